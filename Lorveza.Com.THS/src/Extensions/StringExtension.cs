using System;
using Lorveza.Com.THS.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Extensions
{
    /// <summary>
    /// XAML markup extension {s:String ResourceKey=...}: the AppStrings text of the key in the
    /// current UI culture. The service provider is not used, so ProvideValue(null) works from code.
    /// </summary>
    [ContentProperty(nameof(ResourceKey))]
    public class StringExtension : IMarkupExtension
    {
        public string ResourceKey { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppStrings.ResourceManager.GetString(ResourceKey, AppStrings.Culture);
        }
    }
}
