using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace WinModels.XML
{
    public class epg
    {
        public List<Media> MEDIAS { get; set; } = new List<Media>();

        /// <summary>
        /// The epg as XML text, declared utf-8, as it is written into epg.bin.
        /// </summary>
        public string ToXml()
        {
            XmlSerializer xml = new XmlSerializer(this.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                using (TextWriter tw = new StreamWriter(stream, new UTF8Encoding()))
                {
                    xml.Serialize(tw, this);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }
    }
}
