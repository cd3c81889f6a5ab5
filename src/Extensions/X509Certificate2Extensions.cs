/*
 * Adds certificate queries to X509Certificate2: whether it can sign other certificates as an
 * authority, and which host names it carries, taken from the subject's simple name plus entries
 * parsed from the formatted Subject Alternative Name extension text, without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GitHub.Extensions
{
    public static class X509Certificate2Extensions
    {
        static readonly Oid SubjectAlternativeNameExtensionOid = new Oid("2.5.29.17", "Subject Alternative Name");

        public static bool IsSigningCertificateAuthority(this X509Certificate2 cert)
        {
            Ensure.ArgumentNotNull(cert, nameof(cert));

            var isCertificateAuthority = cert.Extensions
                .OfType<X509BasicConstraintsExtension>()
                .Any(x => x.CertificateAuthority);

            var hasKeyCertSign = cert.Extensions
                .OfType<X509KeyUsageExtension>()
                .Any(x => x.KeyUsages.HasFlag(X509KeyUsageFlags.KeyCertSign));

            // Both are required, so a CA flag without the KeyCertSign usage, or the reverse,
            // yields false.
            return isCertificateAuthority && hasKeyCertSign;
        }

        // https://tools.ietf.org/html/rfc5280#section-4.2.1.6 - Subject Alternate Name
        public static string[] GetUniqueSubjectCommonNames(this X509Certificate2 cert)
        {
            Ensure.ArgumentNotNull(cert, nameof(cert));

            var nameInfo = cert.GetNameInfo(X509NameType.SimpleName, false);
            cert.SubjectName.Format(false);

            // The subject name comes first, so subject a.example with SAN entries a.example and
            // b.example gives [a.example, b.example].
            var subjCns = new[] { cert.GetNameInfo(X509NameType.SimpleName, false) };

            var subjectAlternateNames = cert.Extensions.OfType<X509Extension>().Where(x => x.Oid.Value == SubjectAlternativeNameExtensionOid.Value)
                .SelectMany(x => GetSubjectAlternativeNamesFromAsn1String(x.Format(false)));

            return subjCns.Concat(subjectAlternateNames).Distinct().ToArray();
        }

        static IEnumerable<string> GetSubjectAlternativeNamesFromAsn1String(string value)
        {
            // subjectAlternativeName Name ::= X.509 Subject Alternative Name (OID: 2.5.29.17) in the following String format:
            // "[1]DNS Name=<host1>, [2]DNS Name=<host2>, [3]DNS Name=<host3>"
            var split = value.Split(',');
            // Each comma piece keeps only the text after its last '=', or the whole piece if it
            // has none: "[1]DNS Name=a, [2]DNS Name=b" gives "a" and "b".
            return split.Select(x => x.Contains('=') ? x.Split('=').LastOrDefault() : x).Select(x => x.Trim()).Distinct();
        }
    }
}
