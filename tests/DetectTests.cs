/*
 * Checks the target label across device changes. Each Plug rewrites the device registry, which the
 * form's polling thread reads and its timer shows. Update stays enabled only while a known model
 * is connected.
 */
using System.Windows.Forms;
using Xunit;

namespace HPUpdateTool.Tests
{
    public class DetectTests
    {
        /// <summary>
        /// ReadReg's mapping, read through the polling thread and shown by the tick.
        /// </summary>
        [Fact]
        public void ShowsEachModelAndUnplug()
        {
            using (Device device = new Device())
            using (Window window = new Window())
            {
                Button update = window.Control<Button>("imageUpdate_button");
                // A new Device starts with the CE platform and OrigName CP60.
                Window.Wait(() => window.Target == "CP60 CE");
                Assert.True(window.Get(() => update.Enabled));

                // OrigName stays CP60, yet the label says CPT9700 CE. On this platform the
                // platform value alone decides the model.
                device.Plug(Device.TaurusCE);
                Window.Wait(() => window.Target == "CPT9700 CE");
                // With the Mobile platform, OrigName picks the model: CP60 gives CP60 MOBILE and
                // CPT9700 gives CPT9700 MOBILE.
                device.Plug(Device.Mobile, "CP60");
                Window.Wait(() => window.Target == "CP60 MOBILE");
                device.Plug(Device.Mobile, "CPT9700");
                Window.Wait(() => window.Target == "CPT9700 MOBILE");
                // The comparison is exact and case-sensitive.
                device.Plug(Device.CE.ToUpper());
                Window.Wait(() => window.Target == "Unconnected");
                Assert.False(window.Get(() => update.Enabled));

                device.Plug(Device.CE);
                Window.Wait(() => window.Target == "CP60 CE");
                // Unplug deletes the device folder, so the registry can no longer be read.
                device.Unplug();
                Window.Wait(() => window.Target == "Unconnected");
                Assert.False(window.Get(() => update.Enabled));
            }
        }
    }
}
