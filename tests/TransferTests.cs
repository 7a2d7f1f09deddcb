/*
 * Sends packages, cab files and backgrounds through the form and checks what lands in the device
 * folder and its process log. The helpers build the files in the PC folder and wait for the
 * connected default device. Update fills the form and presses its button. Complete waits for the
 * success status and checks that Update can be pressed again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HPUpdateTool.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// The same seed always gives the same bytes, so two calls with different seeds give
        /// different content.
        /// </summary>
        private static byte[] Bytes(int count, int seed)
        {
            byte[] bytes = new byte[count];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Writing to an existing name replaces its content, which the cab test uses to resend a
        /// different file.
        /// </summary>
        private static string PcFile(Device device, string name, byte[] content)
        {
            string path = Path.Combine(device.Pc, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// A zip package whose Version.xml names the version, with an AutoLoader.exe, its own
        /// background, a driver and an empty folder.
        /// </summary>
        private static string Package(Device device, string name, string version)
        {
            // The zip is closed before it is returned, so the form can read it.
            string path = Path.Combine(device.Pc, name);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string file in new[] { "Version.xml", "AutoLoader.exe", "LoaderBackground.png", "driver.dll" })
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(file).Open()))
                        writer.Write(file == "Version.xml" ? "<HP><version>" + version + "</version></HP>" : file);
                }
                // A name ending in '/' makes a directory entry with no content.
                zip.CreateEntry("Fonts/");
            }
            return path;
        }

        private static Window Connected()
        {
            Window window = new Window();
            // The default Device shows as CP60 CE once the polling has read it.
            Window.Wait(() => window.Target == "CP60 CE");
            return window;
        }

        private static void Complete(Window window)
        {
            Window.Wait(() => window.Status == "Transfer Complete");
            Assert.True(window.Get(() => window.Control<Button>("imageUpdate_button").Enabled));
        }

        /// <summary>
        /// A .cab larger than one buffer goes whole to \CAB\Default, and sending again replaces it.
        /// </summary>
        [Fact]
        public void SendsCabWithAndWithoutBackground()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                // One million bytes.
                string cab = PcFile(device, "Image.cab", Bytes(1000000, 1));
                ProgressBar bar = window.Control<ProgressBar>("update_progressBar");
                bool moved = false;
                // Runs on the UI thread; |= keeps moved true once any repaint has seen a positive
                // value.
                window.Do(() => bar.Invalidated += (sender, e) => moved |= bar.Value > 0);
                window.Update(cab, "");
                Complete(window);
                Assert.True(moved);
                Assert.Equal(File.ReadAllBytes(cab), File.ReadAllBytes(device.PathOf(@"\CAB\Default\Image.cab")));
                // The copy is framed by a mount and an unmount of CAB on the device.
                Assert.Equal(new[] { "Unlock.exe MOUNT CAB", "Unlock.exe UNMOUNT CAB" }, device.Processes);

                // Replaces the cab at the same path with 500,000 other bytes. The device copy
                // matches only if the old, longer file was fully replaced.
                PcFile(device, "Image.cab", Bytes(500000, 2));
                string background = PcFile(device, "bg.png", Bytes(5000, 3));
                // With install set, the last process started is AutoLoader in Direct mode.
                window.Update(cab, background, true);
                Complete(window);
                Assert.Equal(File.ReadAllBytes(cab), File.ReadAllBytes(device.PathOf(@"\CAB\Default\Image.cab")));
                Assert.Equal(File.ReadAllBytes(background), File.ReadAllBytes(device.PathOf(@"\CAB\LoaderBackground.png")));
                Assert.Equal(@"\CAB\AutoLoader.exe Direct", device.Processes.Last());
            }
        }

        /// <summary>
        /// AutoLoader.exe and the chosen background go to \CAB, the rest to \CAB\Default.
        /// </summary>
        [Fact]
        public void SendsPackageForTheConnectedModel()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                // The package is a zip even though its extension is .clh.
                string package = Package(device, "Image.clh", "HP-C.1.60.0");
                string background = PcFile(device, "bg.png", Bytes(5000, 3));
                window.Update(package, background);
                Complete(window);
                Assert.Equal("AutoLoader.exe", File.ReadAllText(device.PathOf(@"\CAB\AutoLoader.exe")));
                Assert.Equal(File.ReadAllBytes(background), File.ReadAllBytes(device.PathOf(@"\CAB\LoaderBackground.png")));
                // Only Version.xml and driver.dll reach Default. The package's own background does
                // not, the chosen one goes to \CAB, and the empty Fonts folder adds no file.
                Assert.Equal(new[] { "Version.xml", "driver.dll" },
                    Directory.GetFiles(device.PathOf(@"\CAB\Default")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
                // The temporary extraction folder, named from the package's base name, is gone
                // after the transfer.
                Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "T~Image")));
            }
        }

        [Fact]
        public void RefusesPackageForAnotherModel()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                // A package versioned for the CPT9700 is refused by a CP60 CE device.
                window.Update(Package(device, "Taurus.zip", "HP-C.1.97.0"), "");
                Window.Wait(() => window.Status == "Unavailable Packages");
                // The folders exist, since reading a missing one would throw, but nothing is
                // copied into them.
                Assert.Empty(Directory.GetFileSystemEntries(device.PathOf(@"\CAB\Default")));
                Assert.Empty(Directory.GetFiles(device.PathOf(@"\CAB")));
                Assert.True(window.Get(() => window.Control<Button>("imageUpdate_button").Enabled));
            }
        }

        [Fact]
        public void SendsBackgroundOnly()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                // A .bmp file is still stored under the name LoaderBackground.png.
                string background = PcFile(device, "bg.bmp", Bytes(5000, 3));
                // An empty image path leaves the image box unticked.
                window.Update("", background);
                Complete(window);
                Assert.Equal(File.ReadAllBytes(background), File.ReadAllBytes(device.PathOf(@"\CAB\LoaderBackground.png")));
            }
        }

        /// <summary>
        /// Each mistake shows its message, sends nothing and leaves Update to be pressed again, and
        /// the device is still followed.
        /// </summary>
        [Fact]
        public void RefusesMistakes()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                CheckBox image = window.Control<CheckBox>("image_checkBox");
                CheckBox png = window.Control<CheckBox>("png_checkBox");
                // Applies a change to the form, presses Update and expects this message with no
                // status text and no process started.
                Action<Action, string> refused = (fill, message) =>
                {
                    window.Do(fill);
                    window.Click("imageUpdate_button_Click");
                    Assert.Equal(message, window.MessageBox());
                    Window.Wait(() => window.Get(() => window.Control<Button>("imageUpdate_button").Enabled));
                    Assert.Equal("", window.Status);
                    Assert.Empty(device.Processes);
                };
                // Nothing ticked.
                refused(() => { }, "Please check the file");
                // The background box is ticked with an empty path.
                refused(() => png.Checked = true, "Please choose file");
                // With both boxes ticked and both paths empty, the message names the image file.
                refused(() => image.Checked = true, "Please choose image file");

                string cab = PcFile(device, "Image.cab", Bytes(10, 1));
                // Unplugged before Update is pressed, so the connection check fails.
                device.Unplug();
                // A valid image with the background unticked gets past the earlier checks to the
                // connection check.
                refused(() => { window.Control<TextBox>("image_textBox").Text = cab; png.Checked = false; }, "Can't connect target");
                // The polling thread still runs after the refusals and reports the unplug.
                Window.Wait(() => window.Target == "Unconnected");
            }
        }

        /// <summary>
        /// A file the device cannot create ends the transfer as failed, and the next update sends
        /// afresh.
        /// </summary>
        [Fact]
        public void ReportsFailedCopy()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                string cab = PcFile(device, "Image.cab", Bytes(1000, 1));
                // A folder at the file's path keeps the device from creating the file.
                Directory.CreateDirectory(device.PathOf(@"\CAB\Default\Image.cab"));
                window.Update(cab, "");
                // The message box comes before the status is set, so it is closed first.
                Assert.Equal("Can't copy file", window.MessageBox());
                Window.Wait(() => window.Status == "Transfer Fail");
                Assert.True(window.Get(() => window.Control<Button>("imageUpdate_button").Enabled));

                // With the obstacle removed, the same cab is sent again.
                Directory.Delete(device.PathOf(@"\CAB\Default\Image.cab"));
                window.Update(cab, "");
                Complete(window);
                Assert.Equal(File.ReadAllBytes(cab), File.ReadAllBytes(device.PathOf(@"\CAB\Default\Image.cab")));
            }
        }

        /// <summary>
        /// After one update in batch mode, each device plugged in next gets it too, until the box is
        /// unticked.
        /// </summary>
        [Fact]
        public void BatchModeUpdatesEachNewDevice()
        {
            using (Device device = new Device())
            using (Window window = Connected())
            {
                string cab = PcFile(device, "Image.cab", Bytes(1000, 1));
                CheckBox batch = window.Control<CheckBox>("batch_checkBox");
                // Set before the first update, so that update is repeated for each device plugged
                // in later.
                window.Do(() => batch.Checked = true);
                window.Update(cab, "");
                Window.Wait(() => window.Status == "Transfer Complete");

                device.Unplug();
                Window.Wait(() => window.Target == "Unconnected");
                // The new device reports a different model. A plain .cab goes to it anyway, and no
                // package check applies.
                device.Plug(Device.TaurusCE);
                Window.Wait(() => window.Status == "Transfer Complete");
                Assert.Equal(File.ReadAllBytes(cab), File.ReadAllBytes(device.PathOf(@"\CAB\Default\Image.cab")));
                // After a batch transfer, the test expects Update to stay disabled.
                Assert.False(window.Get(() => window.Control<Button>("imageUpdate_button").Enabled));

                window.Do(() => batch.Checked = false);
                device.Unplug();
                Window.Wait(() => window.Target == "Unconnected");
                device.Plug(Device.CE);
                Window.Wait(() => window.Target == "CP60 CE");
                // Unplug deleted the old process log, so an empty log means that no transfer ran
                // on this device.
                Assert.Empty(device.Processes);
                Assert.True(window.Get(() => window.Control<Button>("imageUpdate_button").Enabled));
            }
        }
    }
}
