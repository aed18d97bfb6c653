/*
 * Saves three extension strings as an XML file with the root element "ext" and reads them back.
 * Serialize renders the object to UTF-8 text in memory, then writes those bytes to the target
 * file. Deserialize parses the file with DTDs prohibited and external resolution turned off, and
 * returns a new object.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WinMPMS
{
    [Serializable, XmlRoot("ext")]
    public class FileExtensions
    {
        [XmlElement]
        public string VideoExt { get; set; }

        [XmlElement]
        public string ImageExt { get; set; }

        [XmlElement]
        public string TargzExt { get; set; }

        /// <summary> 
        /// 序列化文件
        /// </summary> 
        /// <param name="FilePath">序列化文件位置</param> 
        public void Serialize(string FilePath)
        {
            string stringObject = string.Empty;

            XmlSerializer xml = new XmlSerializer(this.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                // A UTF8Encoding made with the parameterless constructor writes no byte order
                // mark, so the saved bytes have none.
                using (TextWriter tw = new StreamWriter(stream, new UTF8Encoding()))
                {
                    xml.Serialize(tw, this);
                    stringObject = Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            // FileMode.Create replaces any existing file at FilePath.
            using (FileStream fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                byte[] results = Encoding.UTF8.GetBytes(stringObject);
                fs.Write(results, 0, results.Length);
                fs.Close();
            }
        }

        /// <summary> 
        /// 反序列化文件
        /// </summary> 
        /// <param name="FilePath">反序化文件位置</param> 
        public FileExtensions Deserialize(string FilePath)
        {
            // Opened outside a using block; CloseInput lets the reader close it even when reading
            // throws.
            FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            XmlSerializer xml = new XmlSerializer(this.GetType());
            // A document that contains a DTD makes reading throw instead of being processed.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, CloseInput = true };
            FileExtensions mySettings;
            using (XmlReader reader = XmlReader.Create(fs, settings))
            {
                // The result is a separate object, and the instance this method is called on stays
                // unchanged.
                mySettings = (FileExtensions)xml.Deserialize(reader);
            }

            fs.Close();
            fs.Dispose();

            return mySettings;
        }
    }
}
