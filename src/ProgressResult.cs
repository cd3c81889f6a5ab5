namespace GitHub
{
    /// <summary>
    /// One step of a long operation: how far it is (0 to 100) and what git or the step said.
    /// </summary>
    public class ProgressResult
    {
        public ProgressResult(int progressValue, string progressText = "")
        {
            ProgressValue = progressValue;
            ProgressText = progressText;
        }

        public int ProgressValue { get; private set; }
        public string ProgressText { get; private set; }
    }
}
