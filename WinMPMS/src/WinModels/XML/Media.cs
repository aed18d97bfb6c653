namespace WinModels.XML
{
    public class Media : MediaItem
    {
        public long size { get; set; }
        /// <summary>
        /// The file's MD5 in upper case.
        /// </summary>
        public string crcstring { get; set; }
    }
}
