using NLog;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.UI;
using Octokit;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace GitHub.Extensions
{
    /// <summary>
    /// Maps an exception whose message matches the pattern in Original to a user-facing heading and
    /// message.
    /// </summary>
    public class Translation
    {
        readonly ErrorMessage defaultMessage;
        readonly Func<Exception, ErrorMessage> translator;

        public Translation(string original, string heading, string message)
        {
            Original = original;
            defaultMessage = new ErrorMessage(heading, message);
        }

        public Translation(string original, Func<Exception, ErrorMessage> translator)
        {
            Original = original;
            this.translator = translator;
        }

        /// <summary>
        /// The format string's first placeholder is filled with translator(e). For example, "Could
        /// not read {0}" with a translator returning "a.txt" gives "Could not read a.txt".
        /// </summary>
        public Translation(string original, string heading, string messageFormatString, Func<Exception, string> translator)
            : this(original, heading, messageFormatString)
        {
            this.translator = e =>
                new ErrorMessage(heading, String.Format(
                    CultureInfo.InvariantCulture, messageFormatString,
                    translator(e)));
        }

        public string Original { get; private set; }

        /// <summary>
        /// Try to translate the downloaded information into an error message
        /// </summary>
        /// <param name="exception">The exception that was returned from the web request</param>
        /// <returns>An error string, or null if there was no translation match</returns>
        public ErrorMessage Translate(Exception exception)
        {
            Ensure.ArgumentNotNull(exception, "exception");
            var matched = Match(exception);

            if (matched == null)
                return null;

            // Without a translator, a partial match (Item2 holds the matched line) fills
            // placeholders by running Original as a regex over that line. For example, Original
            // "fatal: (.+)", line "fatal: oops" and message "Error: $1" give "Error: oops".
            if (translator == null)
            {
                if (matched.Item2 != null)
                {
                    var heading = defaultMessage.HeadingHasPlaceholders ?
                                      Regex.Replace(matched.Item2, Original, defaultMessage.Heading) :
                                      defaultMessage.Heading;
                    var message = defaultMessage.MessageHasPlaceholders ?
                                      Regex.Replace(matched.Item2, Original, defaultMessage.Message) :
                                      defaultMessage.Message;
                    return new ErrorMessage(heading, message);
                }
                // Exact matches return the fixed message unchanged.
                return defaultMessage;
            }

            return translator(exception);
        }

        protected virtual Tuple<Translation, string> Match(Exception exception)
        {
            var message = exception.Message;
            var validationError = exception as ApiValidationException;
            // For API validation errors, the first error's message, when present, is used instead
            // of the exception message.
            var error = validationError?.ApiError?.Errors?.FirstOrDefault();

            if (error != null)
            {
                message = error.Message ?? message;
            }

            // If the message matches exactly, we're golden
            if (Original == message) return Tuple.Create(this, (string)null);

            // Okay, how about we check it against all the error messages
            var allErrorMessages = message.Split(new[] { '\r', '\n', '\x1B' }, StringSplitOptions.RemoveEmptyEntries);

            // An exact match is fine too...
            if (allErrorMessages.Any(l => l == Original))
                return Tuple.Create(this, (string)null);

            // Or if the error looks like JSON, maybe it's a JSON blob nested in the middle
            try
            {
                // Only text starting with a brace or bracket is parsed as JSON. A parse failure is
                // caught below and falls through to the regex check.
                var error3 = (message.StartsWith("{", StringComparison.Ordinal) || message.StartsWith("[", StringComparison.Ordinal)) ?
                    JsonConvert.DeserializeObject<Octokit.ApiError>(message) : null;

                if (error3 != null && (error3.Message == Original || error3.Errors != null && error3.Errors.Any(e => e.Message == Original)))
                    return Tuple.Create(this, (string)null);
            }
            catch (Exception)
            {
                // Clearly this error message looks like JSON because of file paths, so ignore this whole bit
            }

            // Or if the error has a partial match, we're good enough
            var partial = allErrorMessages.FirstOrDefault(l => Regex.IsMatch(l, Original, RegexOptions.IgnoreCase));

            return partial != null ? Tuple.Create(this, partial) : null;
        }
    }

    /// <summary>
    /// Matches purely on exception type and ignores the message. Original is null.
    /// </summary>
    public class Translation<TException> : Translation where TException : Exception
    {
        public Translation(string heading, string message)
            : base(null, heading, message)
        { }

        protected override Tuple<Translation, string> Match(Exception exception)
        {
            // A non-null tuple with a null Item2 makes Translate return the fixed message
            // unchanged.
            if (exception is TException)
                return Tuple.Create((Translation)null, (string)null);

            return null;
        }
    }
}
