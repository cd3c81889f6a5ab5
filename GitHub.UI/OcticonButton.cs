using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// The base of the views' buttons.
    /// </summary>
    public class OcticonButton : Button
    {
    }
}
