/*
 * Handles the WinMPMS command line. With fewer than two arguments it prints usage and returns.
 * Otherwise it deserializes args[0] as an epg and hands the epg, the target folder args[1] and the
 * optional package path args[2] to frm_PlayListPub.ShowDialog.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace WinMPMS
{
    static class Program
    {
        /// <summary>
        /// WinMPMS.exe &lt;playlist.xml&gt; &lt;target folder&gt; [upgrade package]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("WinMPMS.exe <playlist.xml> <target folder> [upgrade package]");
                return;
            }
            WinModels.XML.epg epg;
            using (FileStream fs = new FileStream(args[0], FileMode.Open, FileAccess.Read))
            {
                epg = (WinModels.XML.epg)new XmlSerializer(typeof(WinModels.XML.epg)).Deserialize(fs);
            }
            new frm_PlayListPub().ShowDialog(args[1], epg, args.Length > 2 ? args[2] : null);
        }
    }
}
