/*
 * One menu entry: Id 0 logs out, and any other Id opens a new page of TargetType.
 */
using System;

namespace Welritec.SCMS.Apps.View
{
    public class NavigationDrawerMenuItem
    {
        public int Id { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public Type TargetType { get; set; }
    }
}
