/*
 * Builds a fresh device folder and a PC folder in the temp directory for each test. RAPI_DEVICE
 * points at the device folder. Plug writes registry.txt with Platform and OrigName, and Unplug
 * deletes the whole device folder. PathOf maps device paths into the folder, and Processes reads
 * its process log. The variable is process-wide, which is why tests run one at a time.
 */
using System;
using System.IO;

namespace HPUpdateTool.Tests
{
    /// <summary>
    /// A device folder for the stand-in rapi.dll (stubs/), named by RAPI_DEVICE.
    /// </summary>
    public sealed class Device : IDisposable
    {
        /// <summary>
        /// Platform values that the tests write into the device registry.
        /// </summary>
        public const string CE = "{733fbced-d7f5-46db-99d5-b96a8a7efdb8}";
        public const string TaurusCE = "{8007c3cf-78a8-44bf-99d0-d26980477a1a}";
        public const string Mobile = "{8786CEC0-7256-413A-BAA3-39B5F435A826}";
        /// <summary>
        /// The path is only named here; Plug creates the folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The PC's side: packages and backgrounds to send.
        /// </summary>
        public readonly string Pc = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pc-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The variable is set before Plug, so the first poll already sees this device's folder.
        /// </summary>
        public Device(string platform = CE, string origName = "CP60")
        {
            Environment.SetEnvironmentVariable("RAPI_DEVICE", Folder);
            Plug(platform, origName);
        }

        public void Plug(string platform, string origName = "CP60")
        {
            // Recreates the folder after an Unplug, so the device can be plugged in again.
            Directory.CreateDirectory(Folder);
            // One line per value, written as key\name=data.
            File.WriteAllText(Path.Combine(Folder, "registry.txt"),
                "Windows CE Tools\\Platform=" + platform + "\nIdent\\OrigName=" + origName + "\n");
        }

        public void Unplug()
        {
            Directory.Delete(Folder, true);
        }

        public string PathOf(string devicePath)
        {
            // For example, "\CAB\Default\Image.cab" becomes Folder/CAB/Default/Image.cab.
            return Path.Combine(Folder, devicePath.TrimStart('\\').Replace('\\', '/'));
        }

        public string[] Processes
        {
            // Returns an empty array when the log does not exist, for example after an Unplug.
            get { return File.Exists(PathOf("processes.log")) ? File.ReadAllLines(PathOf("processes.log")) : new string[0]; }
        }

        public void Dispose()
        {
            // A test may have unplugged already, and Delete throws on a missing folder.
            if (Directory.Exists(Folder))
                Unplug();
            Directory.Delete(Pc, true);
        }
    }
}
