using System.Windows.Input;

namespace GitHub.UI
{
    /// <summary>
    /// A button shown as a link.
    /// </summary>
    public class OcticonLinkButton : OcticonButton
    {
        public OcticonLinkButton()
        {
            Cursor = Cursors.Hand;
        }
    }
}
