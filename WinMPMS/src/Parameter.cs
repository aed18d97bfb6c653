/*
 * Groups a play list, a set of file names, play time settings and a string builder in one object
 * with settable properties.
 */
using System.ComponentModel;
using System.Text;

using WinModels;

namespace WinMPMS
{
    public class Parameter
    {
        public BindingList<PlayListItem> PlayList { get; set; }
        public string[] FileNames { get; set; }
        public PlayListTimePara PlayListTimePara { get; set; }
        public System.Text.StringBuilder StringBuilder { get; set; }
    }
}
