/*
 * Checks that each Browse button opens a file dialog with the right filter, and that choosing a
 * file puts its path in the matching text box and ticks the matching check box. Choose fills in
 * the open dialog from the test thread through Window.Dialog. Each click goes through Window.Click
 * so the modal dialog does not block the test.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HPUpdateTool.Tests
{
    public class BrowseTests
    {
        /// <summary>
        /// Types the file name into the open file dialog and presses Open. Returns the dialog's filter.
        /// </summary>
        private static string Choose(Window window, string file)
        {
            return window.Dialog(dialog =>
            {
                // The dialog's controls are listed once here and searched twice below.
                ComboBox[] boxes = Window.Descendants(dialog).OfType<ComboBox>().ToArray();
                // The editable combo whose type is exactly ComboBox takes the file name;
                // subclasses are excluded by the type test.
                boxes.First(b => b.GetType() == typeof(ComboBox) && b.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                // The drop-down-list combo shows the active filter, and its text is read before
                // Open closes the dialog.
                string filter = boxes.First(b => b.DropDownStyle == ComboBoxStyle.DropDownList).Text;
                // The ampersand is removed so that a mnemonic such as "&Open" still matches.
                Window.Descendants(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                return filter;
            });
        }

        [Fact]
        public void FillsTheBoxAndTicksIt()
        {
            using (Device device = new Device())
            using (Window window = new Window())
            {
                string package = Path.Combine(device.Folder, "pkg.clh");
                string background = Path.Combine(device.Folder, "bg.png");
                // Both files exist, so the open dialog accepts the typed names.
                File.WriteAllText(package, "");
                File.WriteAllText(background, "");

                window.Click("imageBrowse_button_Click");
                Assert.Equal("*.clh;*.cab;*.zip", Choose(window, package));
                // The handler fills the box only after the dialog closes, so the test polls for
                // the path.
                Window.Wait(() => window.Get(() => window.Control<TextBox>("image_textBox").Text) == package);
                Assert.True(window.Get(() => window.Control<CheckBox>("image_checkBox").Checked));

                window.Click("pngBrowse_button_Click");
                Assert.Equal("*.bmp;*.png", Choose(window, background));
                Window.Wait(() => window.Get(() => window.Control<TextBox>("png_textBox").Text) == background);
                Assert.True(window.Get(() => window.Control<CheckBox>("png_checkBox").Checked));
            }
        }
    }
}
