/*
 * Reads one named resource from an assembly's manifest as UTF-8 text. If the assembly holds no
 * resource of that name, it throws FileNotFoundException naming both the resource and the
 * assembly.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace GitHub.Helpers
{
    public class EmbeddedResource : IEmbeddedResource
    {
        readonly Assembly assembly;
        readonly string name;

        public EmbeddedResource(Assembly assembly, string name)
        {
            Ensure.ArgumentNotNull(assembly, "assembly");
            Ensure.ArgumentNotNullOrEmptyString(name, "name");

            this.assembly = assembly;
            this.name = name;
        }

        public string GetResourceAsString()
        {
            // The name must match the manifest resource name exactly. An unknown name gives a null
            // stream rather than an exception, which is why the check below is needed.
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "The resource '{0}' is not in {1}", name, assembly.FullName));

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
