/*
 * An invalid argument makes the patcher exit with 2 and log the call error, and a new form has
 * nine images in CtrlImagelist and an icon.
 */
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    public class StartTests
    {
        [Fact]
        public void WrongArgumentExitsWith2AndWindowHasNineImages()
        {
            Assert.Equal(2, Ui.RunPatcher("/FALSCH"));
            Assert.Contains("Errorlevel Fehler beim Aufruf", Ui.Log);

            using (Form1 form = Ui.NewForm())
            {
                Assert.Equal(9, Priv.Get<ImageList>(form, "CtrlImagelist").Images.Count);
                Assert.NotNull(form.Icon);
            }
        }
    }
}
