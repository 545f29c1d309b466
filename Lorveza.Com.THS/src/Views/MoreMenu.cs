/*
 * Holds three settable strings with no logic; unset values stay null.
 */
namespace Lorveza.Com.THS.Views
{
    public class MoreMenu
    {
        public string MenuIconSource { get; set; }
        public string MenuLabel { get; set; }
        public string MenuName { get; set; }
    }
}
