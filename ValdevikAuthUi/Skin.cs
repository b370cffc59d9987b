using System.Drawing;
using System.Windows.Forms;

namespace ValdevikAuthUi
{
    public static class Skin
    {
        public static Form CreateMessageForm(string title, string message, bool topMost)
        {
            Form form = CreateForm(title, message, new Size(420, 170));
            form.TopMost = topMost;
            return form;
        }

        public static Form CreateCompactMessageForm(string title, string message)
        {
            return CreateForm(title, message, new Size(300, 120));
        }

        private static Form CreateForm(string title, string message, Size size)
        {
            // The plainest message form: the title as caption, the message, and an OK button
            // that closes it with DialogResult.OK.
            Form form = new Form
            {
                Text = title,
                ClientSize = size,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            form.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, Padding = new Padding(12) });
            form.Controls.Add(ok);
            form.AcceptButton = ok;
            return form;
        }
    }
}
