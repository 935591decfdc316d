using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SyvoRix.VS10X.MethodBlockMarker.Tests
{
    public class ShowInfoTest
    {
        [Fact]
        public void ShowInfoOpensTheInfoDialogWithItsImageAndText()
        {
            Form[] openForms = null;
            Size? imageSize = null;
            string text = null;
            // ShowInfo blocks in ShowDialog; the timer ticks in the dialog's message loop, reads
            // what it shows and closes it.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                openForms = Application.OpenForms.Cast<Form>().ToArray();
                imageSize = openForms.SelectMany(f => f.Controls.Find("pictureBox1", true)).OfType<PictureBox>()
                    .Where(p => p.Image != null).Select(p => (Size?)p.Image.Size).FirstOrDefault();
                text = openForms.SelectMany(f => f.Controls.Find("lblInfo", true)).Select(l => l.Text).FirstOrDefault();
                foreach (var form in openForms)
                    form.Close();
            };
            timer.Start();

            new MethodBlockHighlightService().ShowInfo();

            Assert.IsType<FInfo>(Assert.Single(openForms));
            Assert.Equal(new Size(374, 185), imageSize);
            Assert.False(string.IsNullOrWhiteSpace(text));
            // A modally shown form is only hidden when it closes; ShowInfo must dispose it.
            Assert.True(openForms[0].IsDisposed);
        }
    }
}
