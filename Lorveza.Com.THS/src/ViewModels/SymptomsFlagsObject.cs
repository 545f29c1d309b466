/*
 * Holds a named flag with set and visible states as plain properties.
 */
using Xamarin.Forms;

namespace Lorveza.Com.THS.ViewModels
{
    public class SymptomsFlagsObject
    {
        public string Name { get; set; }

        public bool IsSet { get; set; }

        public bool IsVisible { get; set; }
    }
}
