using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// A password box that, unlike PasswordBox, exposes the password as Text and raises
    /// TextChanged when it changes. The box itself only ever shows one mask character per
    /// password character.
    /// </summary>
    public class SecurePasswordBox : PromptTextBox
    {
        const char MaskChar = '\u25CF';

        string password = string.Empty;
        bool settingPassword;
        bool remasking;

        public SecurePasswordBox()
        {
            IsUndoEnabled = false;
        }

        /// <summary>
        /// The password (not the masked text that is shown).
        /// </summary>
        public new string Text
        {
            get { return password; }
            set
            {
                password = value ?? string.Empty;
                settingPassword = true;
                base.Text = new string(MaskChar, password.Length);
                settingPassword = false;
            }
        }

        /// <summary>
        /// Each edit of the shown text (typing, deleting, pasting) is applied to the password at
        /// the same place, then the shown text is masked again. TextChanged is raised once, after
        /// the password has been updated. Setting Text raises it when the masked length changes.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (remasking)
                return;
            if (settingPassword)
            {
                base.OnTextChanged(e);
                return;
            }

            var shown = base.Text;
            foreach (var change in e.Changes)
            {
                password = password.Remove(change.Offset, change.RemovedLength)
                    .Insert(change.Offset, shown.Substring(change.Offset, change.AddedLength));
            }
            var caret = CaretIndex;
            remasking = true;
            base.Text = new string(MaskChar, password.Length);
            remasking = false;
            CaretIndex = caret;
            base.OnTextChanged(e);
        }
    }
}
