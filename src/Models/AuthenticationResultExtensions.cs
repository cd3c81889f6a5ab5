using System;

namespace GitHub.Models
{
    /// <summary>
    /// Extensions to the <see cref="AuthenticationResult"/> enumeration.
    /// </summary>
    public static class AuthenticationResultExtensions
    {
        /// <summary>
        /// Determines if the result represents a failure.
        /// </summary>
        /// <param name="result">The result to check.</param>
        /// <returns>false if the result is <see cref="AuthenticationResult.Success"/>, otherwise true.</returns>
        public static bool IsFailure(this AuthenticationResult result)
        {
            // Every value other than Success counts as a failure.
            return result != AuthenticationResult.Success;
        }

        /// <summary>
        /// Determines if the result represents a success.
        /// </summary>
        /// <param name="result">The result to check.</param>
        /// <returns>true if the result is <see cref="AuthenticationResult.Success"/>, otherwise false.</returns>
        public static bool IsSuccess(this AuthenticationResult result)
        {
            return result == AuthenticationResult.Success;
        }

        /// <summary>
        /// Converts an instance of <see cref="AuthenticationResult"/> to its analogous <see
        /// cref="EnterpriseLoginResult"/> instance.
        /// </summary>
        /// <param name="result">The <see cref="AuthenticationResult"/> to convert.</param>
        /// <returns>The analogous <see cref="EnterpriseLoginResult"/> instance.</returns>
        /// <exception cref="ArgumentException">
        /// If no analogous conversion exists for the given instance of <see
        /// cref="AuthenticationResult"/>.
        /// </exception>
        public static EnterpriseLoginResult ToEnterpriseLoginResult(this AuthenticationResult result)
        {
            // Only these three values have an enterprise counterpart. Any other value throws
            // instead of mapping to a default.
            switch (result)
            {
                case AuthenticationResult.CredentialFailure:
                    return EnterpriseLoginResult.CredentialFailure;
                case AuthenticationResult.VerificationFailure:
                    return EnterpriseLoginResult.VerificationFailure;
                case AuthenticationResult.Success:
                    return EnterpriseLoginResult.Success;
                default:
                    throw new ArgumentException("Unknown AuthenticationResult: " + result, "result");
            }
        }
    }
}
