/*
 * Authentication outcomes, separating bad credentials from failed verification.
 */
namespace GitHub.Models
{
    public enum AuthenticationResult
    {
        CredentialFailure,
        VerificationFailure,
        Success,
    }
}
