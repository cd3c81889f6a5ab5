using System.ComponentModel.Composition;

namespace GitHub.IO
{
    /// <summary>
    /// The version of the operating system the program runs on.
    /// </summary>
    [Export]
    public class OperatingSystemInfo
    {
        public System.OperatingSystem Version
        {
            get { return System.Environment.OSVersion; }
        }
    }
}
