/*
 * Static helpers for a WinForms app: extension methods that blank the Text of TextBoxes directly
 * inside a Panel or GroupBox, an MD5 hex digest of a file read in 1 MiB chunks, a repeated SHA1
 * hash of a string, a VLC registry check, and a media length query delegated to UCVLC. The methods
 * share no state, and none calls another except the two clearing wrappers.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.Web.Security;

namespace WinControls
{
    public static class Common
    {
        /// <summary>
        /// 清空panel所以textbox
        /// </summary>
        public static void TextBoxClear(this Panel panel)
        {
            textBoxClear(panel);
        }
        public static void ClearTextBox(this GroupBox groupBox)
        {
            textBoxClear(groupBox);
        }
        /// <summary>
        /// Looks only at direct children; TextBoxes inside nested containers are left as they are.
        /// </summary>
        private static void textBoxClear(Control control)
        {
            foreach (object o in control.Controls)
            {
                if (o is TextBox)
                {
                    ((TextBox)o).Text = "";
                }
            }
        }

        /// <summary>
        /// MD5
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetFileMD5Str(string filePath)
        {
            const int bufferSize = 1024 * 1024;
            // The file is opened read-only, and other readers may keep it open at the same time.
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[bufferSize];

            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
            md5Provider.Initialize();
            long offset = 0;
            // Example for a file of 2.5 MiB: chunks of 1 MiB, 1 MiB and 0.5 MiB; the third reaches
            // the end and is finalized. A file of exactly 1 MiB is finalized on its first chunk,
            // because offset plus readSize equals the length.
            while (offset < fileStream.Length)
            {
                long readSize = bufferSize;
                if (offset + readSize > fileStream.Length)
                    readSize = fileStream.Length - offset;

                fileStream.Read(buffer, 0, Convert.ToInt32(readSize));
                // Only the chunk that reaches the end of the file goes through
                // TransformFinalBlock (an empty file gets an empty one below). Hash is read from
                // the provider after that.
                if (offset + readSize < fileStream.Length) //不是最后一个数据块
                {
                    md5Provider.TransformBlock(buffer, 0, Convert.ToInt32(readSize), buffer, 0);
                }
                else
                {
                    md5Provider.TransformFinalBlock(buffer, 0, Convert.ToInt32(readSize));
                }
                offset += bufferSize;
            }
            if (fileStream.Length == 0)
                md5Provider.TransformFinalBlock(buffer, 0, 0);
            fileStream.Close();
            byte[] hash = md5Provider.Hash;
            md5Provider.Clear();

            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte, so the 16-byte MD5 hash gives 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// SHA1加密,SHA1重复5次
        /// </summary>
        /// <param name="String">加密字符</param>
        /// <returns></returns>
        public static string ToSHA1(this string String)
        {
            string Cache_String = String;
            for (int i = 0; i < 5; i++)
            {
                // Round i trims i characters from the end before hashing: round 0 hashes the input
                // as it is, then rounds 1 to 4 hash the 40-character uppercase hex result cut to
                // 39, 38, 37 and 36 characters. An empty input is hashed untrimmed.
                if ((Cache_String.Length - i) > 0)
                {
                    Cache_String = Cache_String.Substring(0, Cache_String.Length - i);
                }
                Cache_String = FormsAuthentication.HashPasswordForStoringInConfigFile(Cache_String, "SHA1");
            }
            return Cache_String;
        }

        /// <summary>
        /// 获取视频长度
        /// </summary>
        /// <returns></returns>
        public static int GetAudoLength(string filePath)
        {
            // UCVLC is created only for this call and disposed on return.
            using (UCVLC uc_vlc = new UCVLC())
            {
                return uc_vlc.GetLength(filePath);
            }
        }

        /// <summary>
        /// VLC插件
        /// </summary>
        /// <returns></returns>
        public static bool IsInstallVLC()
        {
            // OpenSubKey returns null when the key is absent, so the result reflects only whether
            // that key exists under HKEY_LOCAL_MACHINE.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VideoLAN\VLC", false))
            {
                return rk != null;
            }
        }
    }
}
