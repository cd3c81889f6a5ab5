using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GitHub.Extensions
{
    /// <summary>
    /// Turns a failure into the text of a user error. The error type gives the heading (what
    /// failed); the first translation that matches the exception gives the cause, otherwise the
    /// error type's own message does.
    /// </summary>
    public class ErrorMessageTranslator
    {
        readonly IDictionary<ErrorType, ErrorMessage> userErrorMessages;
        readonly IList<Translation> translations;

        public ErrorMessageTranslator(IDictionary<ErrorType, ErrorMessage> userErrorMessages, IEnumerable<Translation> translations)
        {
            Ensure.ArgumentNotNull(userErrorMessages, "userErrorMessages");
            Ensure.ArgumentNotNull(translations, "translations");

            this.userErrorMessages = userErrorMessages;
            this.translations = translations.ToList();
        }

        /// <summary>
        /// The messageArgs fill the {0}-style placeholders of the error type's heading and message,
        /// for example "Could not discard changes to {0}" with "a.txt". A matched translation
        /// replaces the message; its heading is used only for Global, whose heading says nothing
        /// about what failed.
        /// </summary>
        public UserErrorTranslation GetUserErrorTranslation(ErrorType errorType, Exception exception, params object[] messageArgs)
        {
            ErrorMessage userError;
            if (!userErrorMessages.TryGetValue(errorType, out userError))
                userError = userErrorMessages[ErrorType.Global];

            var heading = Format(userError.Heading, messageArgs);
            var message = Format(userError.Message, messageArgs);

            var translated = Translate(exception);
            if (translated != null)
            {
                message = translated.Message;
                if (errorType == ErrorType.Global)
                    heading = translated.Heading;
            }

            return new UserErrorTranslation(heading, message);
        }

        /// <summary>
        /// The first translation that matches the exception, or null.
        /// </summary>
        public ErrorMessage Translate(Exception exception)
        {
            if (exception == null)
                return null;

            return translations
                .Select(t => t.Translate(exception))
                .FirstOrDefault(m => m != null);
        }

        static string Format(string text, object[] messageArgs)
        {
            if (text == null || messageArgs == null || messageArgs.Length == 0)
                return text;

            return String.Format(CultureInfo.CurrentCulture, text, messageArgs);
        }
    }

    public class UserErrorTranslation
    {
        public UserErrorTranslation(string errorMessage, string causeOrResolution)
        {
            ErrorMessage = errorMessage;
            CauseOrResolution = causeOrResolution;
        }

        public string ErrorMessage { get; private set; }
        public string CauseOrResolution { get; private set; }
    }
}
