using System.Windows.Forms;
using LibVLCSharp.Shared;

namespace WinControls
{
    /// <summary>
    /// VLC播放控件: reads media through libvlc.
    /// </summary>
    public class UCVLC : UserControl
    {
        private LibVLC _libVLC;

        public UCVLC()
        {
            Core.Initialize();
            _libVLC = new LibVLC();
        }

        /// <summary>
        /// Parses the local file and returns its duration in whole seconds.
        /// </summary>
        public int GetLength(string filePath)
        {
            using (Media media = new Media(_libVLC, filePath, FromType.FromPath))
            {
                media.Parse(MediaParseOptions.ParseLocal).Wait();
                return (int)(media.Duration / 1000);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _libVLC.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
