/*
 * Wraps the rapi.dll calls the program uses to reach a connected device: connecting, reading its
 * registry, starting a program on it and creating, writing and deleting its files. RapiConnect is
 * the only method with logic of its own. It runs the blocking CeRapiInit on a worker thread and
 * gives up after a fixed wait. The other methods pass their arguments straight through and supply
 * the fixed flags and null pointers that the native calls take. Registry handles reach callers as
 * uint and are widened back to IntPtr on each call, while file handles stay IntPtr.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace HPUpdateTool
{
    /// <summary>
    /// The program's wrapper over ActiveSync's rapi.dll, which reaches the connected device.
    /// HANDLE and HKEY are pointer-sized in rapi.dll's calls.
    /// </summary>
    public class RAPI
    {
        /// <summary>
        /// Win32 access flag; every file RapiCreateFile opens is opened for writing only.
        /// </summary>
        private const int GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Win32 attribute for a plain file, given to every created file.
        /// </summary>
        private const int FILE_ATTRIBUTE_NORMAL = 0x80;
        /// <summary>
        /// CeRapiInit blocks until a device connects, so RapiConnect waits this long at most.
        /// </summary>
        private const int CONNECT_TIMEOUT = 2000;

        /// <summary>
        /// CeCreateProcess fills this struct. Sequential layout keeps the native field order, so
        /// the marshaller copies the two handles and two ids back in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// Each import below uses Unicode marshalling, so the string paths and value names go to
        /// the device as UTF-16.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeRapiInit();
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeRapiUninit();
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeRegOpenKeyEx(IntPtr hKey, string lpszSubKey, int ulOptions, int samDesired, out IntPtr phkResult);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeRegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref int lpType, byte[] lpData, ref int lpcbData);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeRegCloseKey(IntPtr hKey);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeCreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
            bool bInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpCurrentDirectory, IntPtr lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeCreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CeCreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes,
            int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeWriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeCloseHandle(IntPtr hObject);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeDeleteFile(string lpFileName);

        /// <summary>
        /// True when a device answers. CeRapiInit runs on a worker thread; when it has not
        /// returned in time, CeRapiUninit ends it and no device is reported.
        /// </summary>
        public bool RapiConnect()
        {
            // Starts non-zero so that nothing reads as success unless CeRapiInit has assigned it.
            int hr = -1;
            Thread init = new Thread(delegate() { hr = CeRapiInit(); });
            // Marked as background, so a thread still stuck in CeRapiInit cannot keep the process
            // alive after the form closes.
            init.IsBackground = true;
            init.Start();
            // Join returns false when CONNECT_TIMEOUT passes first. For example, an init taking
            // 2500 ms makes this return false at 2000 ms.
            if (!init.Join(CONNECT_TIMEOUT))
            {
                CeRapiUninit();
                return false;
            }
            // CeRapiInit returns an HRESULT, and only 0 counts as connected. A negative error code
            // gives false.
            return hr == 0;
        }

        public void RapiDisconnect()
        {
            CeRapiUninit();
        }

        /// <summary>
        /// Opens subKey under the device's root key of the same name as key, e.g. HKEY_LOCAL_MACHINE.
        /// </summary>
        public int RapiRegOpenKey(RegistryKey key, string subKey, out uint hKey)
        {
            int root;
            // The match is on the exact Name. Only the root keys of the Registry class match, so a
            // subkey such as "HKEY_CURRENT_USER\Software" falls to the default. Any name not
            // listed, HKEY_LOCAL_MACHINE among them, also takes the default root.
            switch (key.Name)
            {
                case "HKEY_CLASSES_ROOT": root = unchecked((int)0x80000000); break;
                case "HKEY_CURRENT_USER": root = unchecked((int)0x80000001); break;
                case "HKEY_USERS": root = unchecked((int)0x80000003); break;
                default: root = unchecked((int)0x80000002); break;
            }
            IntPtr result;
            // Options and access mask are both 0. The return value is the registry error code,
            // with 0 meaning hKey holds an open key that must go back through RapiRegCloseKey.
            int error = CeRegOpenKeyEx(new IntPtr(root), subKey, 0, 0, out result);
            hKey = (uint)result.ToInt64();
            return error;
        }

        public int RapiRegGetValue(uint hKey, string valueName, int reserved, ref int type, byte[] data, ref int dataLength)
        {
            // dataLength goes in as the size of data and comes back as the byte count the device
            // wrote. type receives the value's registry type.
            return CeRegQueryValueEx(new IntPtr(hKey), valueName, new IntPtr(reserved), ref type, data, ref dataLength);
        }

        public int RapiRegCloseKey(uint hKey)
        {
            return CeRegCloseKey(new IntPtr(hKey));
        }

        /// <summary>
        /// Starts app with args on the device and lets go of its handles.
        /// </summary>
        public bool RapiProcess(string app, string args)
        {
            PROCESS_INFORMATION pi;
            // No startup info, no current directory and creation flags 0. When the call fails, pi
            // was never filled, so there are no handles to close.
            if (!CeCreateProcess(app, args, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out pi))
                return false;
            // Closing both handles only drops this side's references. The device process keeps
            // running, and the method never waits for it to exit.
            CeCloseHandle(pi.hThread);
            CeCloseHandle(pi.hProcess);
            return true;
        }

        public bool RapiCreateDirectory(string path)
        {
            return CeCreateDirectory(path, IntPtr.Zero);
        }

        /// <summary>
        /// Opens a device file for writing. Returns INVALID_HANDLE_VALUE, (IntPtr)(-1), on failure.
        /// </summary>
        public IntPtr RapiCreateFile(string fileName, int shareMode, int creationDisposition)
        {
            // Share mode and creation disposition come from the caller. Access is always
            // GENERIC_WRITE and attributes are always FILE_ATTRIBUTE_NORMAL.
            return CeCreateFile(fileName, GENERIC_WRITE, shareMode, IntPtr.Zero, creationDisposition, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
        }

        public bool RapiWriteFile(IntPtr hFile, byte[] buffer, int length, ref int written)
        {
            return CeWriteFile(hFile, buffer, length, ref written, IntPtr.Zero);
        }

        public bool RapiCloseHandle(IntPtr hObject)
        {
            return CeCloseHandle(hObject);
        }

        public bool RapiDeleteFile(string fileName)
        {
            return CeDeleteFile(fileName);
        }
    }
}
