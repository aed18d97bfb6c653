/*
 * Numeric media type codes: video is 1, image is 4.
 */
namespace WinMPMS
{
    public class EnumDefine
    {
        public enum media_typecode
        {
            video = 1,
            image = 4
        }
    }
}
