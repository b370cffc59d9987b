/*
 * Shows modal message dialogs built by Skin, titled from the owner form's caption when it has one
 * and from a fixed tool name otherwise; each form is disposed once its dialog closes.
 */
using System.Windows.Forms;

namespace ValdevikAuthUi
{
    public static class ValdevikDialog
    {
        /// <summary>
        /// A warning over a form captioned "Login" is titled "Login" via ResolveTitle.
        /// </summary>
        public static DialogResult ShowWarning(IWin32Window owner, string message)
        {
            return Show(owner, ResolveTitle(owner), message);
        }

        public static DialogResult ShowInformation(IWin32Window owner, string message)
        {
            return Show(owner, ResolveTitle(owner), message);
        }

        public static DialogResult ShowError(IWin32Window owner, string message)
        {
            return Show(owner, ResolveTitle(owner), message);
        }

        public static DialogResult Show(IWin32Window owner, string title, string message)
        {
            // A null, empty or whitespace-only title falls back to the default caption.
            using (Form form = Skin.CreateMessageForm(string.IsNullOrWhiteSpace(title) ? "VALDEVIK AUTH TOOL" : title, message, true))
            {
                // With no owner, the dialog opens without a parent window.
                return owner == null
                    ? form.ShowDialog()
                    : form.ShowDialog(owner);
            }
        }

        public static DialogResult ShowCompact(IWin32Window owner, string title, string message)
        {
            // The compact form falls back to a shorter default caption.
            using (Form form = Skin.CreateCompactMessageForm(string.IsNullOrWhiteSpace(title) ? "VALDEVIK TOOL" : title, message))
            {
                return owner == null
                    ? form.ShowDialog()
                    : form.ShowDialog(owner);
            }
        }

        private static string ResolveTitle(IWin32Window owner)
        {
            // An owner that is not a Form casts to null here and gets the default title.
            Form ownerForm = owner as Form;
            if (ownerForm != null && !string.IsNullOrWhiteSpace(ownerForm.Text))
            {
                return ownerForm.Text;
            }

            return "VALDEVIK AUTH TOOL";
        }
    }
}
