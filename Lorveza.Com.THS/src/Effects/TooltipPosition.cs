/*
 * Lists the four sides where a tooltip can be placed.
 */
using Xamarin.Forms;

namespace Lorveza.Com.THS.Effects
{
    public enum TooltipPosition { Top, Bottom, Left, Right }
}
