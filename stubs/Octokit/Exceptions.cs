// Stand-in for the hosting service's client library (namespace Octokit): the exceptions that
// Connection throws for error answers (see Connection.CreateException for which status gives which).
using System;
using System.Net;

namespace Octokit
{
    public class ApiException : Exception
    {
        public ApiException(HttpStatusCode statusCode, ApiError apiError)
            : this(statusCode, apiError, "The server answered " + (int)statusCode + " " + statusCode + ".")
        {
        }

        protected ApiException(HttpStatusCode statusCode, ApiError apiError, string defaultMessage)
            : base(apiError?.Message ?? defaultMessage)
        {
            StatusCode = statusCode;
            ApiError = apiError;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public ApiError ApiError { get; private set; }
    }

    // 401: wrong or missing credentials.
    public class AuthorizationException : ApiException
    {
        public AuthorizationException(ApiError apiError)
            : base(HttpStatusCode.Unauthorized, apiError, "The user name or password is not correct.")
        {
        }

        protected AuthorizationException(ApiError apiError, string defaultMessage)
            : base(HttpStatusCode.Unauthorized, apiError, defaultMessage)
        {
        }
    }

    // 401 with "X-GitHub-OTP: required; <type>": the password was right, a one-time code is needed.
    public class TwoFactorRequiredException : AuthorizationException
    {
        public TwoFactorRequiredException(TwoFactorType twoFactorType)
            : base(null, "A two-factor authentication code is required.")
        {
            TwoFactorType = twoFactorType;
        }

        public TwoFactorType TwoFactorType { get; private set; }
    }

    // 403
    public class ForbiddenException : ApiException
    {
        public ForbiddenException(ApiError apiError)
            : base(HttpStatusCode.Forbidden, apiError, "The server refused the request.")
        {
        }
    }

    // 422: the server rejected the data sent.
    public class ApiValidationException : ApiException
    {
        public ApiValidationException(ApiError apiError)
            : base((HttpStatusCode)422, apiError, "The server rejected the request as invalid.")
        {
        }
    }

    // 422 with an error saying the name already exists on this account.
    public class RepositoryExistsException : ApiValidationException
    {
        public RepositoryExistsException(ApiError apiError)
            : base(apiError)
        {
        }
    }

    // 422 with an error saying the account is over its quota of private repositories.
    public class PrivateRepositoryQuotaExceededException : ApiValidationException
    {
        public PrivateRepositoryQuotaExceededException(ApiError apiError)
            : base(apiError)
        {
        }
    }
}
