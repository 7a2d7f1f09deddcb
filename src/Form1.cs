/*
 * Copies update packages and a background image from the PC to a connected device's \CAB folder,
 * one file at a time. A background thread polls the connection every second and reads the device
 * type from the device registry. A timer on the UI thread picks up that value and either enables
 * the Update button or, in batch mode, starts an update by itself. An update checks the choices,
 * connects and prepares the device folder. A worker thread then stages files in the temp folder
 * and starts a chain: TransferFile opens each file through FileCopy, AsyncCopyFile writes it in
 * chunks and calls TransferFile again, and the last step reports through ChangeTransferName, which
 * resets the shared state and turns the timer back on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using Microsoft.Win32;

namespace HPUpdateTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Target codes shared by ReadReg, CheckImage and timer1_Tick; an extracted package is
        /// accepted only when CheckImage returns the same code that was read from the device.
        /// </summary>
        private const int UNKNOW_TARGET = 0;
        private const int CE_TARGET = 2;
        private const int MOBILE_TARGET = 3;
        private const int TAURUS_CE = 0x97;
        private const int TAURUS_MOBILE = 0x9700;
        /// <summary>
        /// Size of each read and write chunk: 409,600 bytes.
        /// </summary>
        private const int BUFFER_SIZE = 1024 * 400;

        private RAPI rapi = new RAPI();
        private string sUnzipPath = "";
        /// <summary>
        /// Device folders: AutoLoader.exe and LoaderBackground.png go to sDestPath, every other
        /// file to sDestDefaultPath.
        /// </summary>
        private string sDestPath = @"\CAB";
        private string sDestDefaultPath = @"\CAB\Default";
        private string sVersion = "";
        private string sTempPngFile = "";
        private int m_TargetType;
        /// <summary>
        /// Flat list of local files queued for transfer; TransferNum is the index of the next one
        /// to send.
        /// </summary>
        private List<string> fileArray = new List<string>();
        private bool bBatchMode = false;
        private Thread transThread;
        private Thread activeThread;
        private FileStream fileReadStream;

        public delegate void InvokeProgress(int value);
        public delegate void InvokeFileName(string value);

        /// <summary>
        /// Last state the timer acted on; iConnectState is written by the polling thread and read
        /// by the timer.
        /// </summary>
        private int tempType = UNKNOW_TARGET;
        private int iConnectState = UNKNOW_TARGET;
        private bool onceBool = false;
        private int TransferNum = 0;
        private byte[] buffer = null;
        /// <summary>
        /// Byte total of all queued files, which fileRead is divided by for the percent bar;
        /// readPosition and fileSize track only the file being copied.
        /// </summary>
        long fileTotalSize = 0;
        private long readPosition = 0;
        private long fileSize = 0;
        private IntPtr fileHandle;
        private bool bCancel = false;
        private int transferNumber = 0;
        private long fileRead = 0;

        public Form1()
        {
            InitializeComponent();

            // The Update button stays off until the timer sees a known target.
            imageUpdate_button.Enabled = false;
            // Fixed temp path for the background image; TempPngFile overwrites it and
            // DeleteTempFile removes it.
            sTempPngFile = System.IO.Path.GetTempPath() + "LoaderBackground.png";
            update_label.Text = "";
            ShowVersion();

            //开线程检测是否连接, 不然RapiConnect的时候会很卡
            activeThread = new Thread(CheckTarget);
            activeThread.Start();
        }

        private void ShowVersion()
        {
            // Reads the file version resource of the running executable, so the label shows the
            // built version instead of the designer text.
            sVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            versionLabel.Text = "version : " + sVersion;
        }

        private void imageBrowse_button_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "*.clh;*.cab;*.zip|*.clh;*.cab;*.zip";

            // Cancelling leaves both the tick box and the path as they were; picking a file ticks
            // the matching box.
            if (dialog.ShowDialog() == DialogResult.Cancel)
                return;
            image_checkBox.Checked = true;
            image_textBox.Text = dialog.FileName;
        }
                private void pngBrowse_button_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "*.bmp;*.png|*.bmp;*.png";

            if (dialog.ShowDialog() == DialogResult.Cancel)
                return;
            png_checkBox.Checked = true;
            png_textBox.Text = dialog.FileName;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            m_TargetType = iConnectState;

            // Acts only when the polled state differs from the last one handled, so one device
            // starts at most one batch update: the timer is off during the transfer, and the state
            // must drop to Unconnected and come back before the next update starts.
            if (tempType != m_TargetType)
            {
                tempType = m_TargetType;
                // The four known targets are handled the same way apart from the label text.
                switch (m_TargetType)
                {
                    case CE_TARGET:
                        targetLabel.Text = "CP60 CE";
                        if (!bBatchMode)
                        {
                            imageUpdate_button.Enabled = true;
                            EnableUI(true);
                        }
                        else
                            UpdatePartition();
                        break;
                    case MOBILE_TARGET:
                        targetLabel.Text = "CP60 MOBILE";
                        if (!bBatchMode)
                        {
                            imageUpdate_button.Enabled = true;
                            EnableUI(true);
                        }
                        else
                            UpdatePartition();
                        break;
                    case TAURUS_CE:
                        targetLabel.Text = "CPT9700 CE";
                        if (!bBatchMode)
                        {
                            imageUpdate_button.Enabled = true;
                            EnableUI(true);
                        }
                        else
                            UpdatePartition();
                        break;
                    case TAURUS_MOBILE:
                        targetLabel.Text = "CPT9700 MOBILE";
                        if (!bBatchMode)
                        {
                            imageUpdate_button.Enabled = true;
                            EnableUI(true);
                        }
                        else
                            UpdatePartition();
                        break;
                    case UNKNOW_TARGET:
                        targetLabel.Text = "Unconnected";
                        update_label.Text = "";
                        imageUpdate_button.Enabled = false;
                        break;
                }
            }
        }

        //主线程卡死无法处理, 所以开子线程处理 by 2008.08.19
        private void CheckTarget()
        {
            // Polls once a second until Abort in Form1_FormClosing; the connect result decides
            // whether the registry is read, and ReadReg opens its own connection.
            while (true)
            {
                bool bState = rapi.RapiConnect();
                rapi.RapiDisconnect();
                if (bState)
                {
                    ReadReg(ref iConnectState);
                }
                else
                {
                    iConnectState = UNKNOW_TARGET;
                }
                Thread.Sleep(1000);
            }
        }

        private void ReadReg(ref int target)
        {
            RegistryKey hklm = null;
            UInt32 rdlm;
            string platform = "";

            //Determines the old Ident platform by checking the UUID first and then the hardware (Ident\Orig\Name)
            rapi.RapiConnect();
            hklm = Registry.LocalMachine;
            // Reads the Platform value into a 256-byte buffer, decoded as UTF-16 with trailing NUL
            // characters trimmed, so at most 128 characters.
            rapi.RapiRegOpenKey(hklm, @"Windows CE Tools", out rdlm);
            int iValType = 0;
            byte[] szType = new byte[256];
            int iLen = szType.Length;
            rapi.RapiRegGetValue(rdlm, "Platform", 0, ref iValType, szType, ref iLen);
            platform = System.Text.Encoding.Unicode.GetString(szType).Trim(new Char[] { '\0' });
            // This platform id needs a second check: an exact match of the Ident OrigName value
            // gives MOBILE_TARGET, and any other value, empty included, gives TAURUS_MOBILE.
            if (platform == "{8786CEC0-7256-413A-BAA3-39B5F435A826}")
            {
                //should be MOBILE but double check that its not a CE target by reading HW platform name
                uint rdident;
                int iValType2 = 0;
                byte[] szType2 = new byte[256];
                int iLen2 = szType.Length;
                string strValType2 = "";
                rapi.RapiRegOpenKey(hklm, @"Ident", out rdident);
                rapi.RapiRegGetValue(rdident, "OrigName", 0, ref iValType2, szType2, ref iLen2);
                strValType2 = System.Text.Encoding.Unicode.GetString(szType2).Trim(new Char[] { '\0' });
                if (strValType2 == @"CP60")
                {
                    target = MOBILE_TARGET;
                }
                else
                {
                    target = TAURUS_MOBILE;
                }
                rapi.RapiRegCloseKey(rdident);
            }
            else if (platform == "{733fbced-d7f5-46db-99d5-b96a8a7efdb8}")
            {
                //CE OS
                target = CE_TARGET;
            }
            else if (platform == "{8007c3cf-78a8-44bf-99d0-d26980477a1a}")
            {
                //CE OS
                target = TAURUS_CE;
            }
            else
            {
                // Unmatched ids give UNKNOW_TARGET, which the timer shows as Unconnected even
                // though a connection exists.
                target = UNKNOW_TARGET;
            }
            rapi.RapiRegCloseKey(rdlm);

            rapi.RapiDisconnect();
        }

        /// <summary>
        /// Clearing the label and disabling the button first keeps a second click from starting
        /// another transfer; UpdatePartition turns the button back on if it refuses.
        /// </summary>
        private void imageUpdate_button_Click(object sender, EventArgs e)
        {
            update_label.Text = "";
            imageUpdate_button.Enabled = false;
            UpdatePartition();
        }

        private void UpdatePartition()
        {
            // Stops the tick from changing the UI or starting another batch update during a
            // transfer. ChangeTransferName turns it back on when the transfer ends, and each early
            // return below as it refuses.
            timer1.Enabled = false;
            update_label.Text = "Start update file...";
            
            SynchProgressBar(0);
            //檢查檔案是否存在, 之後再檢查PC與Target的型態是否吻合
            if (image_checkBox.Checked && image_textBox.Text == "")
            {
                MessageBox.Show("Please choose image file");
                update_label.Text = "";
                imageUpdate_button.Enabled = true;
                timer1.Enabled = true;
                return;
            }

            // At least one box must be ticked, and each ticked box needs a chosen path.
            if (!image_checkBox.Checked && !png_checkBox.Checked) {
                MessageBox.Show("Please check the file");
                update_label.Text = "";
                imageUpdate_button.Enabled = true;
                timer1.Enabled = true;
                return;
            }
            if (png_checkBox.Checked && png_textBox.Text == "")
            {
                MessageBox.Show("Please choose file");
                update_label.Text = "";
                imageUpdate_button.Enabled = true;
                timer1.Enabled = true;
                return;
            }

            // This connection stays open for the whole transfer; ChangeTransferName disconnects
            // when the transfer ends.
            bool bConnectOK = rapi.RapiConnect();
            if (!bConnectOK)
            {
                MessageBox.Show("Can't connect target");
                rapi.RapiDisconnect();
                update_label.Text = "";
                imageUpdate_button.Enabled = true;
                timer1.Enabled = true;
                return;
            }

            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // Runs Unlock.exe on the device with MOUNT CAB and waits three seconds before writing;
            // the same program is run with UNMOUNT CAB when a transfer ends without install.
            rapi.RapiProcess("Unlock.exe", "MOUNT CAB");
            Thread.Sleep(3000);

            // Created before any file is sent, since FileCopy writes most files into \CAB\Default.
            rapi.RapiCreateDirectory(@"\CAB\Default");

            //檢查是否為Batch Mode, 之後必須一併檢查同一type是否抓到2~n台target, 同時連接
            if (batch_checkBox.Checked)
            {
                // Batch mode takes effect only here; unticking the box clears it at once in
                // batch_checkbox_CheckedChanged.
                bBatchMode = true;
            }

            EnableUI(false);

            // Resets the totals and queue that the worker fills; the transfer runs off the UI
            // thread so the form keeps responding.
            fileTotalSize = 0;
            TransferNum = 0;
            fileArray.Clear();
            transThread = new Thread(TransFile);
            transThread.Start();
        }

        private void EnableUI(bool enable)
        {
            image_checkBox.Enabled = enable;
            image_textBox.Enabled = enable;
            imageBrowse_button.Enabled = enable;
            png_checkBox.Enabled = enable;
            png_textBox.Enabled = enable;
            pngBrowse_button.Enabled = enable;
            install_checkBox.Enabled = enable;
        }

        private void TransFile()
        {
            // Three cases by ticked boxes. A .cab image is copied to the temp folder and sent as
            // one file with no type check. Any other image is extracted and its type checked
            // against the device first. A background image alone is sent as one file.
            if (image_checkBox.Checked && png_checkBox.Checked)
            {
                string ext = System.IO.Path.GetExtension(image_textBox.Text);
                if (String.Compare(ext, ".cab", true) == 0)
                {
                    sUnzipPath = TempCabFile(image_textBox.Text);
                    TempPngFile(png_textBox.Text);
                    // The png is queued first and goes to \CAB, while the cab goes to
                    // \CAB\Default, as TransferFile chooses by file name.
                    fileArray.Add(sTempPngFile);
                    fileArray.Add(sUnzipPath);
                    // Sums the queued file sizes so the progress percent covers the whole
                    // transfer, not each file.
                    foreach (string s in fileArray.ToArray())
                    {
                        FileStream f = new FileStream(s, FileMode.Open, FileAccess.Read);
                        fileTotalSize += f.Length;
                        f.Close();
                    }
                    TransferFile(sDestPath);
                }
                else
                {
                    sUnzipPath = UnzipFile(image_textBox.Text);
                    // A package whose type differs from the polled device state is refused: the
                    // extracted folder is deleted and the run ends as Unavailable Packages.
                    if (CheckImage(sUnzipPath) != iConnectState)
                    {
                        Invoke(new InvokeFileName(ChangeTransferName), "Unavailable Packages");
                        DeleteTempFile(sUnzipPath);
                        TransferNum = 0;
                        fileArray.Clear();
                        Cursor.Current = System.Windows.Forms.Cursors.Default;
                        return;
                    }

                    //根據版提升性, 有些版本會沒有png檔, 這時再由工具做替換背景圖的工作
                    System.IO.File.Copy(png_textBox.Text, sUnzipPath + @"\LoaderBackground.png", true);

                    foreach (string s in Directory.GetFiles(sUnzipPath))
                    {
                        FileStream f = new FileStream(s, FileMode.Open, FileAccess.Read);
                        fileTotalSize += f.Length;
                        f.Close();
                    }
                    // CopyFile queues the extracted files and starts the chain.
                    CopyFile(sUnzipPath, sDestPath);
                }
            }
            else if (image_checkBox.Checked && !png_checkBox.Checked)
            {
                string ext = System.IO.Path.GetExtension(image_textBox.Text);
                if (String.Compare(ext, ".cab", true) == 0)
                {
                    sUnzipPath = TempCabFile(image_textBox.Text);
                    fileArray.Add(sUnzipPath);
                    foreach (string s in fileArray.ToArray())
                    {
                        FileStream f = new FileStream(s, FileMode.Open, FileAccess.Read);
                        fileTotalSize += f.Length;
                        f.Close();
                    }
                    TransferFile(sDestPath);
                }
                else
                {
                    sUnzipPath = UnzipFile(image_textBox.Text);
                    if (CheckImage(sUnzipPath) != iConnectState)
                    {
                        Invoke(new InvokeFileName(ChangeTransferName), "Unavailable Packages");
                        DeleteTempFile(sUnzipPath);
                        TransferNum = 0;
                        fileArray.Clear();
                        Cursor.Current = System.Windows.Forms.Cursors.Default;
                        return;
                    }

                    foreach (string s in Directory.GetFiles(sUnzipPath))
                    {
                        FileStream f = new FileStream(s, FileMode.Open, FileAccess.Read);
                        fileTotalSize += f.Length;
                        f.Close();
                    }
                    CopyFile(sUnzipPath, sDestPath);
                }
            }
            else if (!image_checkBox.Checked && png_checkBox.Checked)
            {
                // sUnzipPath points at the temp png so the final DeleteTempFile removes it like
                // any staged file.
                sUnzipPath = sTempPngFile;
                TempPngFile(png_textBox.Text);
                fileArray.Add(sTempPngFile);
                foreach (string s in fileArray.ToArray())
                {
                    FileStream f = new FileStream(s, FileMode.Open, FileAccess.Read);
                    fileTotalSize += f.Length;
                    f.Close();
                }
                TransferFile(sDestPath);
            }
            // Reached once the first file is started; the rest of the transfer runs in
            // AsyncCopyFile callbacks.
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private int CheckImage(string sPath)
        {
            int type = UNKNOW_TARGET;
            // Version.xml is tried first and the text version file second; a folder with neither
            // gives UNKNOW_TARGET.
            if (System.IO.File.Exists(sPath + @"\Version.xml"))
            {
                //新版HP Driver, Image為.cab(Contain dll, mui, htm, ...), Version為.xml
                XmlDocument xd = new XmlDocument();
                xd.Load(sPath + @"\Version.xml");
                // The letter after the first dash picks CE or mobile, and the fourth part after
                // splitting at every '.' and '-' picks the model. For example, four parts with
                // "97" last and the CE letter give TAURUS_CE. A fourth part other than "60" or
                // "97" falls through to the text file check.
                XmlNode xn = xd.SelectSingleNode("HP");
                // A local; the sVersion field shown in the label is not changed.
                string sVersion = xn.SelectSingleNode("version").InnerText;
                string[] vers = sVersion.Split(new char[] { '.', '-' });
                if (sVersion.StartsWith("HP-C")) // Type2
                    type = CE_TARGET;
                else if (sVersion.StartsWith("HP-M")) //Type3
                    type = MOBILE_TARGET;
                else
                    return UNKNOW_TARGET; // is not letter C or M, then return unknow target
                

                if (vers[3] == "60")
                {
                    if (type == CE_TARGET)
                    {
                        return CE_TARGET;
                    }
                    else if (type == MOBILE_TARGET)
                    {
                        return MOBILE_TARGET;
                    }
                }
                else if (vers[3] == "97")
                {
                    if (type == CE_TARGET)
                    {
                        return TAURUS_CE;
                    }
                    else if (type == MOBILE_TARGET)
                    {
                        return TAURUS_MOBILE;
                    }
                }
            }

            if (System.IO.File.Exists(sPath+@"\HPVer.txt"))
            {
                StreamReader f = new StreamReader(sPath+@"\HPVer.txt");
                // Only the first line of the text file is read.
                string sTxtFileVersion = f.ReadLine();
                f.Close();

                //舊版HP Driver, Image為.clh(cab format), Version為.txt
                string[] vers = sTxtFileVersion.Split(new char[] { '.', '-' });
                // Longer prefixes are tested before the one-letter ones they also begin with, so
                // those branches win over the C and M branches.
                if (sTxtFileVersion.StartsWith("HP-CE_V"))
                {
                    return CE_TARGET;
                }
                else if (sTxtFileVersion.StartsWith("HP-V"))
                {
                    return MOBILE_TARGET;
                }
                else if (sTxtFileVersion.StartsWith("HP-Taurus"))
                {
                    return TAURUS_CE;
                }
                else if (sTxtFileVersion.StartsWith("HP-9700"))
                {
                    return TAURUS_CE;
                }
                else if (sTxtFileVersion.StartsWith("HP-C")) // Type2
                {
                    type = CE_TARGET;
                    if (vers[3] == "60")
                    {
                        return CE_TARGET;
                    }
                    else if (vers[3] == "97")
                    {
                        return TAURUS_CE;
                    }
                }
                else if (sTxtFileVersion.StartsWith("HP-M")) //Type3
                {
                    type = MOBILE_TARGET;
                    if (vers[3] == "60")
                    {
                        return MOBILE_TARGET;
                    }
                    else if (vers[3] == "97")
                    {
                        return TAURUS_MOBILE;
                    }
                }
            }
            return UNKNOW_TARGET;
        }

        /// <summary>
        /// Must run on the UI thread; worker code reaches it through Invoke.
        /// </summary>
        public void SynchProgressBar(int value)
        {
            update_progressBar.Value = value; 
        }

        private string UnzipFile(string filePath)
        {
            string tempPath;
            string temp;
            DirectoryInfo tempDi;

            Invoke(new InvokeFileName(ChangeTransferName), "Extracting files from packet...");
            
            //解壓所有的檔案到DirectoryInfo, 為了檢查後面的image的version
            tempPath = Path.GetTempPath();
            temp = Path.GetFileNameWithoutExtension(filePath);

            // For input C:\pkgs\pack.clh this gives temp\pack.zip as the copy and temp\T~pack as
            // the folder; an older folder of that name is removed first so stale files don't mix
            // in.
            temp = tempPath + temp + ".zip";
            if (Directory.Exists(tempPath + "T~" + Path.GetFileNameWithoutExtension(filePath)))
                DeleteTempFile(tempPath + "T~" + Path.GetFileNameWithoutExtension(filePath));

            File.Copy(filePath, temp, true);

            tempDi = Directory.CreateDirectory(tempPath + "T~" + Path.GetFileNameWithoutExtension(filePath));
            
            new UnZip(temp, tempDi.FullName);
            
            File.Delete(temp);
            // Returns the folder that CheckImage and CopyFile read.
            return tempPath + "T~" + Path.GetFileNameWithoutExtension(filePath);
        }

        private void TempPngFile(string filePath)
        {
            File.Copy(filePath, sTempPngFile, true);
        }

        /// <summary>
        /// The returned path is both the staged copy and, as sUnzipPath, the target of the final
        /// delete.
        /// </summary>
        private string TempCabFile(string filePath)
        {
            string tempPath = Path.GetTempPath();
            string fileName = UnZip.GetBasename(Path.GetFileName(filePath));
            string sTmpCabPath = tempPath + "\\" + fileName;
            File.Copy(filePath, sTmpCabPath, true);

            return tempPath + "\\" + fileName;
        }

        private void DeleteTempFile(string filePath)
        {
            // Handles either a file or a folder, removing a folder depth first; the path must
            // exist, since Directory.GetDirectories throws for a missing folder.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                return;
            }
            if (Directory.GetDirectories(filePath).Length == 0 && Directory.GetFiles(filePath).Length == 0)
            {
                Directory.Delete(filePath);
                return;
            }
            foreach (string s in Directory.GetDirectories(filePath))
            {
                DeleteTempFile(s);
            }
            foreach (string s in Directory.GetFiles(filePath))
            {
                File.Delete(s);
            }
            // Every non-empty folder level also removes the temp background image.
            if (File.Exists(sTempPngFile))
            {
                File.Delete(sTempPngFile);
            }
            Directory.Delete(filePath);
        }

        private void CopyFile(string filePath, string destFilePath)
        {
            // Flattens the tree: subfolders are listed before the folder's own files, and only
            // file names go to the device, so equal names in different subfolders land on the same
            // destination.
            foreach (string s in Directory.GetDirectories(filePath))
            {
                CopyFile(s, destFilePath);
            }
            foreach (string s in Directory.GetFiles(filePath))
            {
                fileArray.Add(s);
            }
            // Only the call for the top folder starts the chain, once every file below it is listed.
            // onceBool is set before the chain starts and goes back to false in ChangeTransferName
            // when a transfer ends.
            if (!onceBool && filePath == sUnzipPath)
            {
                onceBool = true;
                TransferFile(destFilePath);
            }
        }

        private void TransferFile(string destFilePath)
        {
            // One step of the chain. It is called once to start and then by AsyncCopyFile after
            // each file finishes. It sends fileArray[TransferNum], or past the end it finishes up.
            if (TransferNum < fileArray.Count)
            {
                string fileName = Path.GetFileName(fileArray[TransferNum]);
                Invoke(new InvokeFileName(ChangeTransferName), "Transmitting CAB files...");
                if (fileName != @"AutoLoader.exe" && fileName != "LoaderBackground.png")
                {
                    FileCopy(fileArray[TransferNum], sDestDefaultPath + @"\" + fileName);
                }
                else
                {
                    //if AutoLoader.exe and Background in image.cab, move to image base
                    FileCopy(fileArray[TransferNum], sDestPath + @"\" + fileName);
                }
                // Advanced here so that the next call from AsyncCopyFile takes the following file.
                TransferNum++;
            }
            else
            {
                // Past the last file: reports completion on the UI thread, deletes the staged
                // files and empties the queue for the next run.
                Invoke(new InvokeFileName(ChangeTransferName), "Transfer Complete");
                DeleteTempFile(sUnzipPath);

                TransferNum = 0;
                fileArray.Clear();
            }
        }

        public void ChangeTransferName(string fileName)
        {
            // The message text is also the end signal: these exact strings reset the shared state
            // and turn the timer back on, while any other text only updates the label.
            if (fileName == "Transfer Complete")
            {
                fileRead = 0;
                timer1.Enabled = true;
                onceBool = false;
                update_progressBar.Value = 0;
                // With install ticked, AutoLoader.exe is started on the device with Direct;
                // otherwise Unlock.exe is run with UNMOUNT CAB.
                if (install_checkBox.Checked) {
                    rapi.RapiProcess(@"\CAB\AutoLoader.exe", "Direct");
                }
                else {
                    rapi.RapiProcess("Unlock.exe", "UNMOUNT CAB");
                }
                rapi.RapiDisconnect();
                // In batch mode the UI stays disabled and the timer starts the next update when a
                // new target appears.
                if (!bBatchMode)
                {
                    EnableUI(true);
                    imageUpdate_button.Enabled = true;
                }
            }
            else if (fileName == "Unavailable Packages" || fileName == "Transfer Cancel" || fileName == "Transfer Fail")
            {
                fileRead = 0;
                timer1.Enabled = true;
                onceBool = false;
                update_progressBar.Value = 0;
                rapi.RapiProcess("Unlock.exe", "UNMOUNT CAB");
                rapi.RapiDisconnect();
                if (!bBatchMode)
                {
                    EnableUI(true);
                    imageUpdate_button.Enabled = true;
                }
            }
            update_label.Text = fileName;
        }

        private void FileCopy(string fileFullPath, string destFullPath)
        {
            // Closes the stream of the previous file before opening the next.
            if (fileReadStream != null)
            {
                fileReadStream.Close();
            }

            fileReadStream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read);
            fileHandle = rapi.RapiCreateFile(destFullPath,3,1);
            // (IntPtr)(-1) is INVALID_HANDLE_VALUE. On failure the destination is deleted and the
            // create is tried once more. If that also fails, the chain stops here and the transfer
            // ends as "Transfer Fail". UpdatePartition clears the list and index of the next one.
            if (fileHandle == (IntPtr)(-1))
            {
                rapi.RapiCloseHandle(fileHandle);
                rapi.RapiDeleteFile(destFullPath);
                fileHandle = rapi.RapiCreateFile(destFullPath, 3, 1);
                if (fileHandle == (IntPtr)(-1))
                {
                    rapi.RapiCloseHandle(fileHandle);
                    MessageBox.Show("Can't copy file");
                    fileReadStream.Close();
                    DeleteTempFile(sUnzipPath);
                    Invoke(new InvokeFileName(ChangeTransferName), "Transfer Fail");
                    return;
                }

            }

            // Reads at most BUFFER_SIZE bytes per call: a 1,000,000-byte file is read as 409,600,
            // 409,600 and 180,800 bytes across callbacks.
            fileSize = fileReadStream.Length;
            if (fileSize > BUFFER_SIZE)
            {
                buffer = new byte[BUFFER_SIZE];
                fileReadStream.BeginRead(buffer, 0, BUFFER_SIZE, new AsyncCallback(AsyncCopyFile), null);
            }
            else
            {
                // A smaller file is read in one call, with a buffer of its exact size.
                buffer = new byte[fileSize];
                fileReadStream.BeginRead(buffer, 0, (int)fileSize, new AsyncCallback(AsyncCopyFile), null);
            }

        }

        private void AsyncCopyFile(IAsyncResult ar)
        {
            // Runs on a thread-pool thread each time a read completes.
            if (!bCancel)
            {
                int numBytesRead = 0;

                lock (fileReadStream)
                {
                    numBytesRead = fileReadStream.EndRead(ar);
                }
                // Writes the chunk to the open device handle.
                rapi.RapiWriteFile(fileHandle, buffer, buffer.Length, ref transferNumber);
                fileRead += numBytesRead;
                readPosition += numBytesRead;

                try
                {
                    // Percent over all queued files: after 409,600 of 2,048,000 total bytes the
                    // bar shows 20. Errors from the Invoke, such as after the form closes, are
                    // ignored.
                    Invoke(new InvokeProgress(SynchProgressBar), (int)(fileRead * 100 / fileTotalSize));
                }
                catch
                {
                }

                // End of this file: closes both ends and asks TransferFile for the next one, which
                // continues the chain on this callback thread.
                if (readPosition >= fileSize)
                {
                    fileReadStream.Close();
                    readPosition = 0;
                    rapi.RapiCloseHandle(fileHandle);
                    TransferFile(sDestPath);
                }
                else
                {
                    lock (fileReadStream)
                    {
                        long bytesToRead = fileSize - readPosition;

                        // Only the last partial chunk gets a smaller buffer, so the final read and
                        // write cover just the bytes left.
                        if (bytesToRead < BUFFER_SIZE)
                        {
                            buffer = new byte[bytesToRead];
                        }

                        fileReadStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(AsyncCopyFile), null);
                    }
                }
            }
            else
            {
                // Reports Transfer Cancel on the UI thread, resets the per-file state and removes
                // the staged files.
                Invoke(new InvokeFileName(ChangeTransferName), "Transfer Cancel");
                bCancel = false;
                readPosition = 0;
                if (fileReadStream != null)
                    fileReadStream.Close();

                DeleteTempFile(sUnzipPath);
            }
        }

        /// <summary>
        /// Ticking only records the choice, and UpdatePartition turns batch mode on; unticking ends
        /// it at once, so the timer stops starting updates.
        /// </summary>
        private void batch_checkbox_CheckedChanged(object sender, EventArgs e)
        {
            if (batch_checkBox.Checked)
            {
                return;
            }
            bBatchMode = false;
        }

        /// <summary>
        /// Both threads are aborted so the polling loop and a running transfer don't keep the
        /// process alive after the window closes.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (transThread != null)
                transThread.Abort();
            if (activeThread != null)
                activeThread.Abort();
        }
    }
}
