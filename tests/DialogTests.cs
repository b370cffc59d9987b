using System;
using System.Linq;
using System.Windows.Forms;
using ValdevikAuthUi;
using Xunit;

public class DialogTests
{
    // Presses OK on the open dialog from a timer and returns its caption and message.
    static string Press(Func<DialogResult> show)
    {
        string seen = null;
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.AcceptButton != null);
                if (form == null) return;
                timer.Stop();
                seen = form.Text + "|" + form.Controls.OfType<Label>().Single().Text;
                form.AcceptButton.PerformClick();
            };
            timer.Start();
            Assert.Equal(DialogResult.OK, show());
        }
        return seen;
    }

    [Fact]
    public void ShowWarningTakesTheOwnerCaptionAndReturnsOk()
    {
        using (var owner = new Form { Text = "Owner Caption" })
            Assert.Equal("Owner Caption|No device", Press(() => ValdevikDialog.ShowWarning(owner, "No device")));
    }

    [Fact]
    public void BlankTitlesGetTheDefaults()
    {
        Assert.Equal("VALDEVIK AUTH TOOL|a", Press(() => ValdevikDialog.ShowInformation(null, "a")));
        Assert.Equal("VALDEVIK AUTH TOOL|b", Press(() => ValdevikDialog.Show(null, " ", "b")));
        Assert.Equal("VALDEVIK TOOL|c", Press(() => ValdevikDialog.ShowCompact(null, null, "c")));
    }
}
