/*
 * Media entry with id, name and path; XML.Media adds size and checksum.
 */
namespace WinModels
{
    public class MediaItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
    }
}
