/*
 * Enterprise login outcomes, adding a server-not-found case to the credential and verification
 * failures.
 */
namespace GitHub.Models
{
    public enum EnterpriseLoginResult
    {
        CredentialFailure,
        VerificationFailure,
        EnterpriseServerNotFound,
        Success,
    }
}
