/*
 * Publishes a playlist to a chosen drive folder behind a modal progress dialog. ShowDialog stores
 * the target path, the playlist and an optional package path, then starts a background thread
 * running PlayListPub before blocking in the modal loop. The worker checks that every media file
 * exists and matches its recorded MD5, checks free space, and copies the files into an aivtmedias
 * folder. It then writes epg.bin there, and writes uup.bin and its checksum file uup.cks at the
 * target path. Progress updates and the final close go through the Invoke helpers, which marshal
 * onto the UI thread, and the dialog ends when InvokeClose disposes it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
namespace WinMPMS
{
    public class frm_PlayListPub : Form
    {
        /// <summary>
        /// Folder created under the target path for the copied media and epg.bin; CreateUUPBin also
        /// uses it to build the paths it records.
        /// </summary>
        public const string MediaFolderName = "aivtmedias";
        /// <summary>
        /// Written into each media entry's path while epg.bin is serialized, in place of the local
        /// folder.
        /// </summary>
        public const string USBMediaFolderName = "usb:///aivtmedias";
        private const string UpgradeFolderName = "aivtupgrade";
        private const string EPGBin = "epg.bin";
        private const string UUPBin = "uup.bin";
        private const string UUPCks = "uup.cks";
        /// <summary>
        /// These three are set by ShowDialog before the worker starts. A null or blank Targz means
        /// no package is copied or recorded.
        /// </summary>
        private WinModels.XML.epg EPG;
        private string SavePath;
        private string Targz;
        private System.ComponentModel.IContainer components;
        private FolderBrowserDialog folderBrowserDialog;
        private ProgressBar pb_Msg;
        private Label lb_Msg;

        public frm_PlayListPub()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The worker is started before base.ShowDialog, which blocks here until the worker calls
        /// InvokeClose.
        /// </summary>
        public void ShowDialog(string savePath,WinModels.XML.epg epg,string targz)
        {
            this.Text = "正在发布到 " + savePath;
            this.SavePath = savePath;
            this.EPG = epg;
            this.Targz = targz;
            Thread MyThread = new Thread(new ThreadStart(PlayListPub));
            MyThread.TrySetApartmentState(ApartmentState.STA);
            // As a background thread, the worker does not keep the process alive if the
            // application exits while publishing.
            MyThread.IsBackground = true;
            MyThread.Name = "PlayListPub";
            MyThread.Start();
            base.ShowDialog();
        }
        public void PlayListPub()
        {

            // usesize sums the sizes recorded in the playlist for files that exist, not sizes read
            // from disk.
            long usesize = 0;
            int max = 0;
            int val = 0;
            string FileName = "";
            StringBuilder FileNotExists = new StringBuilder(string.Empty);
            StringBuilder FileNotCheck = new StringBuilder(string.Empty);
            // With one progress step per media item, val runs from 1 to max, so Value never
            // exceeds Maximum.
            max = EPG.MEDIAS.Count;
            InvokeSetProgressMaximum(max);
            InvokeSetProgressValue(1);
            InvokeSetMsgText("");
            foreach (WinModels.XML.Media item in EPG.MEDIAS)
            {
                val++;
                // The item's folder and name are joined with a backslash; path C:\v and name a
                // b.mp4 give C:\v\a b.mp4.
                FileName = item.path + @"\" + item.name;
                InvokeSetMsgText("校验 "+item.name);
                InvokeSetProgressValue(val);
                if (File.Exists(FileName))
                {
                    usesize += item.size;
                    // The recorded crcstring is compared with the uppercased MD5 string, so it
                    // must itself be stored in uppercase to match.
                    if (item.crcstring != WinControls.Common.GetFileMD5Str(FileName).ToUpper())
                    {
                        FileNotCheck.Append(FileName + Environment.NewLine);
                    }
                }
                else
                {
                    FileNotExists.Append(FileName + Environment.NewLine);
                }
            }
            // Every item is checked before any message, so one dialog lists all missing files.
            // Missing files are reported ahead of checksum failures, and either case stops
            // publishing before anything is written.
            if (FileNotExists.Length > 0)
            {
                MessageBox.Show("下列文件不存在，无法发布节目单。\r\n" + FileNotExists, "文件不存在", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                InvokeClose();
                return;
            }
            if (FileNotCheck.Length > 0)
            {
                MessageBox.Show("下列文件校验不通过，无法发布节目单。\r\n" + FileNotCheck, "校验失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                InvokeClose();
                return;
            }
            DirectoryInfo Di = new DirectoryInfo(SavePath);
            // The root of SavePath, such as E:\, is matched against each DriveInfo name. If none
            // matches, the loop ends and publishing continues without a space check.
            string driver = Di.Root.Name;
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo item in drives)
            {
                if (item.Name.Equals(driver))
                {
                    // Requires the recorded total plus 3 * 1024 = 3072 to be below the free space,
                    // which DriveInfo reports in bytes.
                    if (usesize + 3 * 1024 < item.TotalFreeSpace)
                    {
                        break;
                    }
                    else
                    {
                        MessageBox.Show("磁盘空间不足，无法将节目单发布到指定位置。", "空间不足", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        InvokeClose();
                        return;
                    }
                }
            }
            #region Media
            // One catch below covers every write to the drive: the folder, the copies, epg.bin,
            // uup.bin and uup.cks.
            try
            {
                // CreateSubdirectory returns the folder even if it already exists, and the copies
                // below overwrite, so republishing to the same drive replaces earlier files.
                DirectoryInfo DPath = Di.CreateSubdirectory(MediaFolderName);
                if (!string.IsNullOrWhiteSpace(Targz))
                {
                    // Adds one extra progress step for the package, so the last val equals max.
                    max++;
                }
                val = 0;
                InvokeSetProgressMaximum(max);
                InvokeSetProgressValue(1);
                InvokeSetMsgText("");
                foreach (WinModels.XML.Media item in EPG.MEDIAS)
                {
                    val++;
                    FileName = item.path + @"\" + item.name;
                    InvokeSetMsgText("发布 " + item.name);
                    InvokeSetProgressValue(val);
                    // HttpUtility.UrlEncode turns a space into + and non-ASCII characters into %XX
                    // escapes, so a b.mp4 is stored as a+b.mp4. epg.bin and uup.bin refer to the
                    // files by these same encoded names.
                    File.Copy(FileName, DPath.FullName + @"\" + HttpUtility.UrlEncode(item.name),true);
                }
                if (!string.IsNullOrWhiteSpace(Targz))
                {
                    val++;
                    FileInfo targz = new FileInfo(Targz);
                    InvokeSetMsgText("发布 " + targz.Name);
                    InvokeSetProgressValue(val);
                    File.Copy(targz.FullName, DPath.FullName + @"\" + HttpUtility.UrlEncode(targz.Name),true);
                }
                #endregion
                #region EPG
                // Each item's path and name are saved here, rewritten to their on-drive form for
                // serialization, and restored after epg.bin is written, whether or not that succeeds.
                List<WinModels.MediaItem> localmedias = new List<WinModels.MediaItem>();
                foreach (var v in EPG.MEDIAS)
                {
                    localmedias.Add(new WinModels.MediaItem() { id = v.id, name = v.name, path = v.path });
                    v.path = USBMediaFolderName;
                    v.name = HttpUtility.UrlEncode(v.name);
                }
                try
                {
                    string epgbin = DPath + "\\" + EPGBin;
                    if (File.Exists(epgbin))
                    {
                        File.Delete(epgbin);
                    }
                    // new UTF8Encoding() writes no byte order mark. Deleting first and opening
                    // with append false leave only the new XML.
                    using (StreamWriter sw_epg = new StreamWriter(epgbin, false, new UTF8Encoding()))
                    {
                        sw_epg.Write(EPG.ToXml());
                    }
                }
                finally
                {
                    foreach (var item in localmedias)
                    {
                        // Find returns the first item with the id, so the restore expects ids to
                        // be unique.
                        WinModels.XML.Media tmp = EPG.MEDIAS.Find(o => o.id==item.id);
                        tmp.path = item.path;
                        tmp.name = item.name;
                    }
                }
                #endregion
                #region UUP.bin
                // uup.bin and uup.cks go to SavePath itself, beside the media folder. CreateUUPCks
                // must run second because it hashes the uup.bin just written.
                CreateUUPBin(SavePath);
                #endregion
                #region UUP.cks
                CreateUUPCks(SavePath);
                #endregion
            }
            catch (Exception exc)
            {
                // A failure partway leaves whatever was already copied or written on the drive;
                // nothing is removed.
                MessageBox.Show("发布文件时出现下列错误，无法发布节目单。"+exc.Message, "发布错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                InvokeClose();
                return;
            }
            // Pauses one second with the bar at its last step before the success message.
            System.Threading.Thread.Sleep(1000);
            MessageBox.Show("节目单已成功发布到 \"" + SavePath + "\"。", "发布成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
            InvokeClose();
        }
        private delegate void delegateCallback();
        /// <summary>
        /// When called off the UI thread, this calls itself back there. Dispose then closes the
        /// form, which ends the modal loop started in ShowDialog.
        /// </summary>
        private void InvokeClose()
        {
            if (this.InvokeRequired)
            {
                delegateCallback d = new delegateCallback(InvokeClose);
                this.Invoke(d);
            }
            else
            {
                this.Dispose();
            }
        }
        private delegate void delegateSetValue(object value);
        /// <summary>
        /// From the worker, this reruns itself through lb_Msg.Invoke, which is synchronous, so the
        /// worker waits for each update. An exception while setting the text is written to the
        /// console and dropped.
        /// </summary>
        private void InvokeSetMsgText(object txt)
        {
            if (lb_Msg.InvokeRequired)
            {
                delegateSetValue d = new delegateSetValue(InvokeSetMsgText);
                lb_Msg.Invoke(d, new object[] { txt });
            }
            else
            {
                try
                {
                    lb_Msg.Text = txt.ToString();
                }
                catch (Exception exc) { Console.WriteLine(exc); }
            }
        }
        private void InvokeSetProgressMaximum(object Maximum)
        {
            if (pb_Msg.InvokeRequired)
            {
                delegateSetValue d = new delegateSetValue(InvokeSetProgressMaximum);
                pb_Msg.Invoke(d, new object[] { Maximum });
            }
            else
            {
                // Never below Minimum (1): an empty playlist would otherwise leave no room for
                // Value 1.
                pb_Msg.Maximum = Math.Max((int)Maximum, pb_Msg.Minimum);
            }
        }
        /// <summary>
        /// Value must lie between Minimum (1) and Maximum, or the setter throws, and Invoke carries
        /// that exception back to the worker. Refresh repaints at once instead of waiting for the
        /// message loop.
        /// </summary>
        private void InvokeSetProgressValue(object value)
        {
            if (pb_Msg.InvokeRequired)
            {
                delegateSetValue d = new delegateSetValue(InvokeSetProgressValue);
                pb_Msg.Invoke(d, new object[] { value });
            }
            else
            {
                pb_Msg.Value = (int)value;
                pb_Msg.Refresh();
            }
        }
        private void CreateUUPBin(string savePath)
        {
            string name = "/" + MediaFolderName + "/" + EPGBin;
            string path = string.Empty;
            if (!string.IsNullOrWhiteSpace(Targz))
            {
                // A package named pkg 1.tar.gz gives /aivtmedias/pkg+1.tar.gz, matching the copied
                // name. With no package, path is empty and its prefix is 0.
                path = "/" + MediaFolderName + "/" + HttpUtility.UrlEncode(new FileInfo(Targz).Name);
            }
            // Layout is a 4-byte int then UTF-8 text, repeated for name, path and serial. The
            // prefix is the UTF-8 byte count; "/aivtmedias/epg.bin" gives prefix 19 followed by
            // 19 bytes. The path names the package as it was copied, URL-encoded.
            byte[] namelength = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(name));
            byte[] strName = Encoding.UTF8.GetBytes(name);
            byte[] pathlength = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(path));
            byte[] strPath = Encoding.UTF8.GetBytes(path);

            // Removing backslashes turns a root such as E:\ into E: for the serial lookup. The
            // serial string is stored as returned.
            string sn = new WinControls.USBSerialNumber().getSerialNumberFromDriveLetter(savePath.Replace("\\",""));
            byte[] snlength = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(sn));
            byte[] strsn = Encoding.UTF8.GetBytes(sn);

            byte[] data = new byte[namelength.Length + strName.Length + pathlength.Length + strPath.Length + snlength.Length + strsn.Length];
            int offset = 0;
            Buffer.BlockCopy(namelength, 0, data, offset, namelength.Length); offset += namelength.Length;
            Buffer.BlockCopy(strName, 0, data, offset, strName.Length); offset += strName.Length;
            Buffer.BlockCopy(pathlength, 0, data, offset, pathlength.Length); offset += pathlength.Length;
            Buffer.BlockCopy(strPath, 0, data, offset, strPath.Length); offset += strPath.Length;
            Buffer.BlockCopy(snlength, 0, data, offset, snlength.Length); offset += snlength.Length;
            Buffer.BlockCopy(strsn, 0, data, offset, strsn.Length); offset += strsn.Length;

            string uupbinfilename = savePath + @"\" + UUPBin;
            if (File.Exists(uupbinfilename))
            {
                File.Delete(uupbinfilename);
            }
            // Write(byte[]) writes the bytes unchanged, so the UTF-32 encoding given to
            // BinaryWriter does not affect the output. Deleting first and FileMode.Create both
            // leave only the new content.
            using (FileStream fs = File.Open(uupbinfilename, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(fs, Encoding.UTF32))
                {
                    writer.Write(data);
                }
            }
        }
        /// <summary>
        /// Must run after CreateUUPBin because it hashes that file. The layout is a 4-byte length
        /// followed by the uppercase MD5 text in UTF-8.
        /// </summary>
        private void CreateUUPCks(string savePath)
        {
            string md5 = WinControls.Common.GetFileMD5Str(savePath + @"\" + UUPBin).ToUpper();

            // The prefix is the character count, which equals the UTF-8 byte count only while the
            // MD5 string is ASCII.
            byte[] md5length = BitConverter.GetBytes(md5.Length);
            byte[] strMd5 = Encoding.UTF8.GetBytes(md5);
            byte[] data = new byte[md5length.Length + strMd5.Length];
            Buffer.BlockCopy(md5length, 0, data, 0, md5length.Length);
            Buffer.BlockCopy(strMd5, 0, data, md5length.Length, strMd5.Length);
            string uupckfilename = savePath + @"\" + UUPCks;
            if (File.Exists(uupckfilename))
            {
                File.Delete(uupckfilename);
            }
            using (FileStream fs = File.Open(uupckfilename, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(fs, Encoding.UTF32))
                {
                    writer.Write(data);
                }
            }
        }
        /// <summary>
        /// components is disposed only when it is not null; base.Dispose then releases the form and
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Minimum and Value start at 1 and ControlBox is off, so the user cannot close the dialog;
        /// it goes away only through InvokeClose.
        /// </summary>
        private void InitializeComponent()
        {
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.pb_Msg = new System.Windows.Forms.ProgressBar();
            this.lb_Msg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pb_Msg
            // 
            this.pb_Msg.Location = new System.Drawing.Point(3, 62);
            this.pb_Msg.Minimum = 1;
            this.pb_Msg.Name = "pb_Msg";
            this.pb_Msg.Size = new System.Drawing.Size(383, 25);
            this.pb_Msg.Step = 1;
            this.pb_Msg.TabIndex = 2;
            this.pb_Msg.Value = 1;
            // 
            // lb_Msg
            // 
            this.lb_Msg.AutoSize = true;
            this.lb_Msg.Location = new System.Drawing.Point(9, 22);
            this.lb_Msg.Name = "lb_Msg";
            this.lb_Msg.Size = new System.Drawing.Size(53, 12);
            this.lb_Msg.TabIndex = 3;
            this.lb_Msg.Text = "正在处理";
            // 
            // frm_PlayListPub
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 93);
            this.ControlBox = false;
            this.Controls.Add(this.pb_Msg);
            this.Controls.Add(this.lb_Msg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frm_PlayListPub";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "正在发布...";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
