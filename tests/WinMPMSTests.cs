/*
 * Tests the WinMPMS Common helpers, FileExtensions and the publish dialog. Publishing tests write
 * source files with known MD5s and run the dialog through Publish. They read the caption of the
 * message box it ends with. Then they check the target folder: aivtmedias holds the media, the
 * package and epg.bin, with uup.bin and uup.cks beside it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using WinModels;
using WinModels.XML;
using Xunit;

namespace WinMPMS.Tests
{
    public class WinMPMSTests
    {
        public class ChildForm : Form
        {
        }

        [Fact]
        public void CheckExtension_MatchesAnyFileAgainstTheList()
        {
            // A match on any one file is enough, and case is ignored; an empty list never matches.
            Assert.True(Common.CheckExtension(new[] { "a.jpg", "b.MP4" }, ".mp4|.avi"));
            Assert.False(Common.CheckExtension(new[] { "a.jpg" }, ".mp4|.avi"));
            Assert.False(Common.CheckExtension(new string[0], ".mp4|.avi"));
        }

        [Fact]
        public void IsChcekTimeCross_SameOrOverlappingSlotsClashTouchingOnesDoNot()
        {
            Func<int, int, PlayListTime> slot = (start, end) => new PlayListTime { Start = DateTime.Today.AddHours(start), End = DateTime.Today.AddHours(end) };
            BindingList<PlayListTime> slots = new BindingList<PlayListTime> { slot(10, 11) };
            Assert.True(Common.IsChcekTimeCross(slots, slot(10, 11)));
            Assert.True(Common.IsChcekTimeCross(slots, slot(9, 12)));
            Assert.True(Common.IsChcekTimeCross(slots, slot(10, 12)));
            // 11–12 only touches 10–11 at 11, so touching slots must be allowed.
            Assert.False(Common.IsChcekTimeCross(slots, slot(11, 12)));
        }

        [Fact]
        public void ActivateFrom_KeepsOneWindowPerFormType()
        {
            using (Form parent = new Form { IsMdiContainer = true })
            {
                parent.Show();
                Common.ActivateFrom(typeof(ChildForm), parent);
                Common.ActivateFrom(typeof(ChildForm), parent);
                // The second call reuses the window, leaving one child.
                Form first = parent.MdiChildren.Single();
                Assert.IsType<ChildForm>(first);

                first.Close();
                // Closing removes the child from the static LsForm, so the next call creates a new
                // instance.
                Assert.Empty(Common.LsForm);
                Common.ActivateFrom(typeof(ChildForm), parent);
                Assert.NotSame(first, Common.LsForm.Single());
                // Leaves LsForm empty for other tests.
                Common.LsForm.Single().Close();
            }
        }

        [Fact]
        public void FileExtensions_DeserializeGivesBackWhatSerializeWrote()
        {
            string file = Path.GetTempFileName();
            new FileExtensions { VideoExt = ".mp4|.avi", ImageExt = ".jpg", TargzExt = ".tar.gz" }.Serialize(file);
            FileExtensions read = new FileExtensions().Deserialize(file);
            Assert.Equal(new[] { ".mp4|.avi", ".jpg", ".tar.gz" }, new[] { read.VideoExt, read.ImageExt, read.TargzExt });
            File.Delete(file);
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string Md5(byte[] data)
        {
            // Uppercase hex, the form crcstring holds.
            return string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("X2")));
        }

        private static Media NewMedia(string folder, int id, string name, int size)
        {
            byte[] data = new byte[size];
            // Seeded with id, so each file's content and MD5 repeat.
            new Random(id).NextBytes(data);
            File.WriteAllBytes(Path.Combine(folder, name), data);
            return new Media { id = id, name = name, path = folder, size = size, crcstring = Md5(data) };
        }

        /// <summary>
        /// Runs the dialog as Program does, closes the MessageBox its worker thread shows, and
        /// returns that box's caption.
        /// </summary>
        private static string Publish(string target, epg epg, string targz)
        {
            string caption = null;
            // ShowDialog blocks this thread, so a background thread polls every 100 ms and reads
            // and closes the box through Invoke.
            Thread closer = new Thread(() =>
            {
                while (caption == null)
                {
                    Thread.Sleep(100);
                    Form box = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        caption = (string)box.Invoke(new Func<string>(() => { string text = box.Text; box.Close(); return text; }));
                    }
                }
            }) { IsBackground = true };
            closer.Start();
            new frm_PlayListPub().ShowDialog(target, epg, targz);
            // The closer ends once it has read a caption.
            closer.Join();
            return caption;
        }

        [Fact]
        public void ShowDialog_PublishesMediaPackageEpgAndUup()
        {
            string source = NewFolder(), target = NewFolder();
            epg epg = new epg();
            epg.MEDIAS.Add(NewMedia(source, 1, "my clip.mp4", 3000));
            epg.MEDIAS.Add(NewMedia(source, 2, "b.jpg", 2000));
            string targz = Path.Combine(source, "my update.tar.gz");
            File.WriteAllText(targz, "package");

            Assert.Equal("发布成功", Publish(target, epg, targz));

            string medias = Path.Combine(target, "aivtmedias");
            // Spaces become '+', so "my clip.mp4" is stored as "my+clip.mp4".
            Assert.Equal(new[] { "b.jpg", "epg.bin", "my+clip.mp4", "my+update.tar.gz" }, Directory.GetFiles(medias).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, "my clip.mp4")), File.ReadAllBytes(Path.Combine(medias, "my+clip.mp4")));
            string epgText = File.ReadAllText(Path.Combine(medias, "epg.bin"), Encoding.UTF8);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", epgText);
            epg written = (epg)new XmlSerializer(typeof(epg)).Deserialize(new StringReader(epgText));
            Assert.Equal(new[] { "usb:///aivtmedias/my+clip.mp4", "usb:///aivtmedias/b.jpg" }, written.MEDIAS.Select(m => m.path + "/" + m.name));
            // The caller's epg keeps its source paths.
            Assert.Equal(new[] { source + "/my clip.mp4", source + "/b.jpg" }, epg.MEDIAS.Select(m => m.path + "/" + m.name));

            byte[] uup = File.ReadAllBytes(Path.Combine(target, "uup.bin"));
            // Each string is a 4-byte BitConverter length followed by its UTF-8 bytes.
            // "/aivtmedias/epg.bin" gives 19, and the trailing "" adds four zero bytes.
            byte[] expected = new[] { "/aivtmedias/epg.bin", "/aivtmedias/my+update.tar.gz", "" }
                .SelectMany(text => BitConverter.GetBytes(text.Length).Concat(Encoding.UTF8.GetBytes(text))).ToArray();
            Assert.Equal(expected, uup);
            // uup.cks holds length 32 and the uppercase MD5 hex of uup.bin.
            Assert.Equal(BitConverter.GetBytes(32).Concat(Encoding.UTF8.GetBytes(Md5(uup))).ToArray(), File.ReadAllBytes(Path.Combine(target, "uup.cks")));

            // An empty epg with no package also succeeds.
            Assert.Equal("发布成功", Publish(NewFolder(), new epg(), null));
        }

        [Fact]
        public void ShowDialog_WarnsForAMissingOrAlteredFileOrAFailedWrite()
        {
            string source = NewFolder(), target = NewFolder();
            epg missing = new epg();
            missing.MEDIAS.Add(NewMedia(source, 1, "a.mp4", 100));
            missing.MEDIAS.Add(new Media { id = 2, name = "gone.mp4", path = source, size = 100, crcstring = "" });
            Assert.Equal("文件不存在", Publish(target, missing, null));

            epg altered = new epg();
            altered.MEDIAS.Add(NewMedia(source, 1, "a.mp4", 100));
            altered.MEDIAS[0].crcstring = Md5(new byte[1]);
            Assert.Equal("校验失败", Publish(target, altered, null));
            // Neither failed check wrote anything into target.
            Assert.Empty(Directory.GetFileSystemEntries(target));

            // A folder in the way of epg.bin makes its write fail.
            Directory.CreateDirectory(Path.Combine(target, "aivtmedias", "epg.bin"));
            // With the checksum right, the only failure left is the write blocked by the folder.
            altered.MEDIAS[0].crcstring = Md5(File.ReadAllBytes(Path.Combine(source, "a.mp4")));
            Assert.Equal("发布错误", Publish(target, altered, null));
            // Even after the failed write, the caller's epg keeps its source path.
            Assert.Equal(source + "/a.mp4", altered.MEDIAS[0].path + "/" + altered.MEDIAS[0].name);
        }
    }
}
