namespace GitHub.Validation
{
    /// <summary>
    /// The outcome of a validator. Before anything was checked (or after a reset) the value is
    /// neither valid nor shown as an error.
    /// </summary>
    public class ReactivePropertyValidationResult
    {
        public static readonly ReactivePropertyValidationResult Unvalidated = new ReactivePropertyValidationResult(false, false, "");
        public static readonly ReactivePropertyValidationResult Success = new ReactivePropertyValidationResult(true, false, "");

        ReactivePropertyValidationResult(bool isValid, bool displayValidationError, string message)
        {
            IsValid = isValid;
            DisplayValidationError = displayValidationError;
            Message = message;
        }

        public static ReactivePropertyValidationResult Failure(string message)
        {
            return new ReactivePropertyValidationResult(false, true, message);
        }

        public bool IsValid { get; private set; }

        public bool DisplayValidationError { get; private set; }

        public string Message { get; private set; }
    }
}
