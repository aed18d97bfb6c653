/*
 * Tests the WinControls helpers and BarcodeControl. Most tests call one helper and compare its
 * result with a value computed in the test. The WMI test fills the static
 * ManagementObjectSearcher.Instances table and clears it afterwards. The BarcodeControl test
 * drives a real window through xdotool, so it needs an X display and that tool. It relies on a
 * borderless form at screen origin, which makes screen, form and panel coordinates coincide. Tests
 * run one at a time, and both the shared table and the UI test depend on this.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WinControls;
using Xunit;

// WinForms under Mono wants one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinControls.Tests
{
    public class WinControlsTests
    {
        [Fact]
        public void GetFileMD5Str_HashesAFileOverOneChunk()
        {
            string file = Path.GetTempFileName();
            // 2 MiB plus 123 bytes, which is 2097275 bytes; the fixed Random(7) seed makes the
            // data repeat across runs.
            byte[] data = new byte[2 * 1024 * 1024 + 123];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(file, data);
            // The expected text uses "x2", so GetFileMD5Str must return 32 lowercase hex digits.
            string expected = string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));
            Assert.Equal(expected, Common.GetFileMD5Str(file));
            File.WriteAllBytes(file, new byte[0]);
            // An emptied file must give the MD5 of zero bytes.
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Common.GetFileMD5Str(file));
            File.Delete(file);
        }

        [Fact]
        public void ToSHA1_RunsFiveRoundsEachCutByItsIndex()
        {
            string expected = "password";
            // Round i drops i characters from the end and then hashes to 40 uppercase hex digits.
            // Round 0 hashes all 8 letters, and rounds 1 to 4 hash 39, 38, 37 and 36 digits of the
            // previous hash.
            for (int i = 0; i < 5; i++)
            {
                expected = expected.Substring(0, expected.Length - i);
                expected = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(expected)).Select(b => b.ToString("X2")));
            }
            Assert.Equal(expected, "password".ToSHA1());
        }

        [Fact]
        public void TextBoxClear_ClearsOnlyDirectTextBoxes()
        {
            Panel panel = new Panel();
            GroupBox groupBox = new GroupBox();
            TextBox direct = new TextBox { Text = "a" }, inGroup = new TextBox { Text = "b" }, nested = new TextBox { Text = "c" };
            Panel inner = new Panel();
            inner.Controls.Add(nested);
            groupBox.Controls.Add(inGroup);
            groupBox.Controls.Add(inner);
            panel.Controls.Add(direct);
            panel.Controls.Add(groupBox);

            // Only the panel's own children are cleared: direct empties, while the TextBox inside
            // groupBox keeps "b".
            panel.TextBoxClear();
            Assert.Equal("", direct.Text);
            Assert.Equal("b", inGroup.Text);

            // This also stops at one level: inGroup clears, but nested, one panel deeper, keeps
            // "c".
            groupBox.ClearTextBox();
            Assert.Equal("", inGroup.Text);
            Assert.Equal("c", nested.Text);
        }

        [Fact]
        public void IsInstallVLC_FollowsTheVideoLanKey()
        {
            // The key must be absent at the start, and creating it needs write access to
            // LocalMachine.
            Assert.False(Common.IsInstallVLC());
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VideoLAN\VLC").Dispose();
            try
            {
                Assert.True(Common.IsInstallVLC());
            }
            finally
            {
                // Removes the whole VideoLAN tree, so the next run starts from the absent state
                // again.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\VideoLAN");
            }
        }

        [Fact]
        public void GetAudoLength_GivesAWavFilesSeconds()
        {
            string file = Path.Combine(Path.GetTempPath(), "silence.wav");
            // 16-bit mono at 8000 Hz is 16000 bytes a second. So dataLength is 48000, the RIFF
            // size field is 48036, and 48000 / 16000 gives 3 seconds.
            const int rate = 8000, seconds = 3, dataLength = rate * 2 * seconds;
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + dataLength); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes: PCM format 1, one channel, the rate, byte rate 16000,
                // block align 2 and 16 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(dataLength); w.Write(new byte[dataLength]);
            }
            Assert.Equal(seconds, Common.GetAudoLength(file));
            File.Delete(file);
        }

        [Fact]
        public void GetSerialNumberFromDriveLetter_OnlyForAUsbDisk()
        {
            Func<string, int, ManagementObject> link = (letter, disk) => new ManagementObject("Win32_LogicalDiskToPartition", new Dictionary<string, object>
            {
                { "Antecedent", @"\\PC\root\cimv2:Win32_DiskPartition.DeviceID=""Disk #" + disk + @", Partition #0""" },
                { "Dependent", @"\\PC\root\cimv2:Win32_LogicalDisk.DeviceID=""" + letter + @"""" },
            });
            // Index is a uint, so its ToString gives "0" or "1", matching the disk number cut out
            // of Antecedent.
            Func<uint, string, string, ManagementObject> drive = (index, interfaceType, pnp) => new ManagementObject("Win32_DiskDrive", new Dictionary<string, object>
            {
                { "Index", index }, { "InterfaceType", interfaceType }, { "PNPDeviceID", pnp },
            });
            ManagementObjectSearcher.Instances.AddRange(new[]
            {
                link("C:", 0), link("E:", 1),
                drive(0, "IDE", @"IDE\DISKST500\5VE1ABCD"),
                drive(1, "USB", @"USBSTOR\DISK&VEN_KINGSTON&PROD_DT&REV_PMAP\60A44C3FACC9E4B0E9B40016&0"),
            });
            try
            {
                USBSerialNumber usb = new USBSerialNumber();
                // E: links to disk 1, a USB drive. The PNPDeviceID segment after the last
                // backslash is returned up to its first '&'.
                Assert.Equal("60A44C3FACC9E4B0E9B40016", usb.getSerialNumberFromDriveLetter("E:"));
                // C: maps to an IDE disk and F: has no link row, so both give "".
                Assert.Equal("", usb.getSerialNumberFromDriveLetter("C:"));
                Assert.Equal("", usb.getSerialNumberFromDriveLetter("F:"));
            }
            finally
            {
                ManagementObjectSearcher.Instances.Clear();
            }
        }

        /// <summary>
        /// Real pointer and key events through xdotool; the form's client area is at screen (0,0).
        /// </summary>
        private static void Xdotool(string args)
        {
            // The process must exit before pumping starts, so the event has been sent.
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
            // Pumps the message loop for 300 ms so the form handles the events before the caller
            // asserts.
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 300)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void BarcodeControl_SelectDragResizeNudgeDelete()
        {
            // Form and panel both sit at (0,0), so a screen point is also a panel point; the
            // button spans x 100–160 and y 50–90.
            Form form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(0, 0), ClientSize = new System.Drawing.Size(400, 300) };
            Panel panel = new Panel { Bounds = new System.Drawing.Rectangle(0, 0, 300, 200) };
            Button button = new Button { Bounds = new System.Drawing.Rectangle(100, 50, 60, 40) };
            form.Controls.Add(panel);
            panel.Controls.Add(button);
            BarcodeControl barcode = new BarcodeControl(button);
            object deleted = null;
            barcode.DelControl += (sender, e) => deleted = sender;
            Exception error = null;
            ThreadExceptionEventHandler onError = (sender, e) => error = e.Exception;
            Application.ThreadException += onError;
            form.Show();
            try
            {
                Xdotool("mousemove 130 70");
                Xdotool("mousedown 1");
                Xdotool("mousemove 160 90");
                Xdotool("mouseup 1");
                // Pressing at 130,70 and moving by (30,20) shifts the button by the same offset.
                Assert.Equal(new System.Drawing.Rectangle(130, 70, 60, 40), button.Bounds);
                Xdotool("mousedown 1");
                Xdotool("mousemove 360 90");
                Xdotool("mouseup 1");
                // A further 200-pixel drag would put Left at 330, but it stops at 240, the panel
                // width 300 minus the button width 60.
                Assert.Equal(240, button.Left);

                // Each handle is grabbed one pixel inside its corner (its outer pixel takes no
                // pointer events under Mono), so the offset is the move plus one.
                Label topLeft = panel.Controls.OfType<Label>().Single(l => l.TabIndex == 0);
                Assert.True(topLeft.Visible);
                Xdotool("mousemove " + (topLeft.Left + 1) + " " + (topLeft.Top + 1));
                Xdotool("mousedown 1");
                Xdotool("mousemove " + (topLeft.Left - 29) + " " + (topLeft.Top - 19));
                Xdotool("mouseup 1");
                // Starting from (240,70)-(300,110), left and top move by -29 and -19 to 211 and
                // 51; right and bottom stay put.
                Assert.Equal(System.Drawing.Rectangle.FromLTRB(211, 51, 300, 110), button.Bounds);

                Label bottomRight = panel.Controls.OfType<Label>().Single(l => l.TabIndex == 4);
                Xdotool("mousemove " + (bottomRight.Left + 1) + " " + (bottomRight.Top + 1));
                Xdotool("mousedown 1");
                Xdotool("mousemove " + (bottomRight.Left - 19) + " " + (bottomRight.Top + 11));
                Xdotool("mouseup 1");
                // Right and bottom move by -19 and +11 to 281 and 121, while left and top stay at
                // 211 and 51.
                Assert.Equal(System.Drawing.Rectangle.FromLTRB(211, 51, 281, 121), button.Bounds);

                Xdotool("mousemove 240 80 click 1");
                Xdotool("key Left");
                // The click at 240,80 lands inside the resized button and selects it; Left then
                // moves it one pixel, from 211 to 210.
                Assert.Equal(210, button.Left);
                Xdotool("key Delete");
                Assert.DoesNotContain(button, panel.Controls.Cast<Control>());
                Assert.Same(button, deleted);
                // This key press must throw nothing, because any exception lands in error, which
                // is checked at the end.
                Xdotool("key Left");

                // Keys pressed after a delete reach no handler of the deleted control. The menu
                // opens at the pointer; 删除 is its fourth 22-pixel item.
                Button other = new Button { Bounds = new System.Drawing.Rectangle(20, 120, 60, 30) };
                panel.Controls.Add(other);
                new BarcodeControl(other).DelControl += (sender, e) => deleted = sender;
                Xdotool("mousemove 50 135 click 1");
                Xdotool("click 3");
                // The menu opened at y 135, so y 214 is 79 pixels lower, inside the fourth item's
                // band of 66 to 88.
                Xdotool("mousemove 105 214 click 1");
                Assert.Same(other, deleted);
                Xdotool("key Delete");
                Assert.Null(error);
            }
            finally
            {
                // ThreadException is static, so the handler is removed to keep it out of later
                // tests.
                Application.ThreadException -= onError;
                form.Dispose();
            }
        }
    }
}
