/*
 * A time slot from Start to End, as IsChcekTimeCross compares them.
 */
using System;

namespace WinModels
{
    public class PlayListTime
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
