using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GitHub.UI
{
    /// <summary>
    /// A link-style toggle button; the views bind IsChecked to whether its popup is open.
    /// </summary>
    public class OcticonLinkToggleButton : ToggleButton
    {
        public OcticonLinkToggleButton()
        {
            Cursor = Cursors.Hand;
        }
    }
}
