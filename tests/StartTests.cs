/*
 * Tests startup, shutdown and package classification. The first test reads the form's title and
 * version label. The second closes the form and waits for both the UI thread and the polling
 * thread to end. The third writes version files into a fresh folder for each case and calls the
 * private CheckImage through reflection, comparing its result with the named Form1 constant.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HPUpdateTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensWithTitleAndVersion()
        {
            using (Device device = new Device())
            using (Window window = new Window())
            {
                Assert.Equal("Hidden Partition Update Tool", window.Get(() => window.Form.Text));
                // The expected text comes from the file version of the assembly that holds Form1.
                string version = FileVersionInfo.GetVersionInfo(typeof(Form1).Assembly.Location).FileVersion;
                Assert.Equal("version : " + version, window.Get(() => window.Control<Label>("versionLabel").Text));
            }
        }

        /// <summary>
        /// Closing aborts the polling thread, so no foreground thread keeps the process alive.
        /// </summary>
        [Fact]
        public void ClosingEndsTheProgram()
        {
            using (Device device = new Device())
            using (Window window = new Window())
            {
                // The thread is read from the form's private field before closing, so its state
                // can still be checked after the form is gone.
                Thread polling = window.Control<Thread>("activeThread");
                // Close runs on the UI thread through Invoke.
                window.Do(window.Form.Close);
                // Closed means the UI thread has finished, because Main returned once the form
                // closed.
                Window.Wait(() => window.Closed && !polling.IsAlive);
            }
        }

        /// <summary>
        /// CheckImage's rules: Version.xml first, HPVer.txt second.
        /// </summary>
        [Fact]
        public void TellsThePackagesModel()
        {
            // Each row holds the Version.xml version, the HPVer.txt text (null means the file is
            // left out) and the name of the expected constant. An unknown HP-X Version.xml gives
            // UNKNOW_TARGET even next to a valid HPVer.txt, while HP-C.1.50.0 next to HP-M.1.97.0
            // gives TAURUS_MOBILE.
            string[][] cases =
            {
                new[] { "HP-C.1.60.0", null, "CE_TARGET" },
                new[] { "HP-C.1.97.0", null, "TAURUS_CE" },
                new[] { "HP-M.1.60.0", null, "MOBILE_TARGET" },
                new[] { "HP-M.1.97.0", null, "TAURUS_MOBILE" },
                new[] { "HP-X.1.60.0", "HP-CE_V1.0", "UNKNOW_TARGET" },
                new[] { "HP-C.1.50.0", "HP-M.1.97.0", "TAURUS_MOBILE" },
                new[] { null, "HP-CE_V1.0", "CE_TARGET" },
                new[] { null, "HP-V1.0", "MOBILE_TARGET" },
                new[] { null, "HP-Taurus1.0", "TAURUS_CE" },
                new[] { null, "HP-9700 1.0", "TAURUS_CE" },
                new[] { null, "HP-C.1.97.0", "TAURUS_CE" },
                new[] { null, "HP-M.1.60.0", "MOBILE_TARGET" },
                new[] { null, "HP-M.1.50.0", "UNKNOW_TARGET" },
                new[] { null, null, "UNKNOW_TARGET" },
            };
            using (Device device = new Device())
            using (Window window = new Window())
            {
                foreach (string[] c in cases)
                {
                    // A new folder for every row keeps an earlier row's files out of this case.
                    string package = Directory.CreateDirectory(Path.Combine(device.Pc, Guid.NewGuid().ToString("N"))).FullName;
                    if (c[0] != null)
                        File.WriteAllText(Path.Combine(package, "Version.xml"), "<HP><version>" + c[0] + "</version></HP>");
                    if (c[1] != null)
                        File.WriteAllText(Path.Combine(package, "HPVer.txt"), c[1] + "\r\n");
                    // Looks up the private static constant by its name, for example CE_TARGET, to
                    // get its value.
                    int expected = (int)typeof(Form1).GetField(c[2], BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    // On failure, the message shows the whole row.
                    Assert.True(expected == (int)window.Call("CheckImage", package), string.Join(" ", c));
                }
            }
        }
    }
}
