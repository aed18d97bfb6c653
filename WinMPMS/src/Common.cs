/*
 * Keeps one open instance per form type under an MDI parent through a shared static list, checks
 * file names against an extension string, and tests a new play time range for overlap with
 * existing ones.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using WinModels;

namespace WinMPMS
{
    public static class Common
    {
        /// <summary>
        /// Forms opened by ActivateFrom; the FormClosed handler removes each one, so a later call
        /// creates a fresh form instead of activating a closed one.
        /// </summary>
        public static System.Collections.Generic.List<Form> LsForm = new System.Collections.Generic.List<Form>();

        public static void ActivateFrom(Type fromType, Form mdiParent, bool maximized = false)
        {
            // If a form of the same type is already open, it is brought forward instead of a
            // second one being opened.
            Form frm = LsForm.Find(delegate (Form o) { return o.GetType().GUID == fromType.GUID; });

            if (frm != null)
            {
                frm.Activate();
            }
            else
            {
                Form NewFrm = (Form)fromType.Assembly.CreateInstance(fromType.FullName);
                NewFrm.MdiParent = mdiParent;
                NewFrm.MaximizeBox = false;
                NewFrm.MinimizeBox = false;
                NewFrm.FormBorderStyle = FormBorderStyle.FixedSingle;
                NewFrm.StartPosition = FormStartPosition.CenterScreen;
                LsForm.Add(NewFrm);

                NewFrm.FormClosed += (sender, e) =>
                {
                    LsForm.Remove(LsForm.Find(delegate (Form o) { return o.GetType().GUID == fromType.GUID; }));
                };
                if (maximized)
                {
                    NewFrm.WindowState = FormWindowState.Maximized;
                }
                NewFrm.Show();
            }
        }

        public static bool CheckExtension(string[] fileNames, string extension)
        {
            foreach (string item in fileNames)
            {
                // Substring test: the extension string ".mp4|.avi" and the file "a.MP4" give true;
                // an empty array gives false.
                if (extension.ToLower().IndexOf(new System.IO.FileInfo(item).Extension.ToLower()) > -1)
                    return true;
            }
            return false;
        }

        public static bool IsChcekTimeCross(BindingList<PlayListTime> lsPlayListTime, PlayListTime newPlayListTime)
        {
            // An exact duplicate range counts as a clash, because the strict tests below would
            // miss it: existing 10–20 against new 10–20 passes none of them.
            if (lsPlayListTime.Where(compare => compare.Start == newPlayListTime.Start && compare.End == newPlayListTime.End).Count() > 0)
            {
                return true;
            }

            // Bounds are compared strictly, so ranges that only touch do not overlap: existing
            // 10–20 with new 20–30 gives false, and with new 15–25 gives true.
            var result = lsPlayListTime.Where(compare =>
                    compare.Start < newPlayListTime.Start && newPlayListTime.Start < compare.End
                    || compare.Start < newPlayListTime.End && newPlayListTime.End < compare.End
                    || newPlayListTime.Start < compare.Start && compare.Start < newPlayListTime.End
                    || newPlayListTime.Start < compare.End && compare.End < newPlayListTime.End
                );
            return result.Count() > 0;
        }
    }
}
