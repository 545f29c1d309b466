using Lorveza.Com.THS.Extensions;
using Plugin.LatestVersion;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(NavigationParameter), "cmd")]
    public partial class MoreCmdsPage : ContentPage
    {
        /// <summary>
        /// Loads the XAML and binds each named element to its field; every lookup must follow
        /// LoadFromXaml, since before it no named element exists and FindByName finds nothing.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Lorveza.Com.THS.Views.MoreCmdsPage));
            ThisPage = this.FindByName<global::Xamarin.Forms.ContentPage>("ThisPage");
            ContainerForAppAbout = this.FindByName<global::Xamarin.Forms.Grid>("ContainerForAppAbout");
            ContentPanel = this.FindByName<global::Xamarin.Forms.StackLayout>("ContentPanel");
            CopyRightToDate1 = this.FindByName<global::Xamarin.Forms.Span>("CopyRightToDate1");
            AppInstalledAtLabel = this.FindByName<global::Xamarin.Forms.Span>("AppInstalledAtLabel");
            AppRunTimesCountLabel = this.FindByName<global::Xamarin.Forms.Span>("AppRunTimesCountLabel");
            DebugReleaseVersionInfo = this.FindByName<global::Xamarin.Forms.Label>("DebugReleaseVersionInfo");
            ContainerForDeviceInfo = this.FindByName<global::Xamarin.Forms.Grid>("ContainerForDeviceInfo");
            DeviceOperatingSystem = this.FindByName<global::Xamarin.Forms.Label>("DeviceOperatingSystem");
            DeviceDisplaySize = this.FindByName<global::Xamarin.Forms.Label>("DeviceDisplaySize");
            DeviceModel = this.FindByName<global::Xamarin.Forms.Label>("DeviceModel");
            DeviceMemoryUsage = this.FindByName<global::Xamarin.Forms.Span>("DeviceMemoryUsage");
            TelephoneNumber = this.FindByName<global::Xamarin.Forms.Label>("TelephoneNumber");
            MobileType = this.FindByName<global::Xamarin.Forms.Label>("MobileType");
            NetworkTypeData = this.FindByName<global::Xamarin.Forms.Label>("NetworkTypeData");
            NetworkTypeVoice = this.FindByName<global::Xamarin.Forms.Label>("NetworkTypeVoice");
            MobileServiceProvider = this.FindByName<global::Xamarin.Forms.Label>("MobileServiceProvider");
            IpAddress = this.FindByName<global::Xamarin.Forms.Label>("IpAddress");
            ContainerForGlossary = this.FindByName<global::Xamarin.Forms.Grid>("ContainerForGlossary");
            GlossaryCollectionView = this.FindByName<global::Xamarin.Forms.CollectionView>("GlossaryCollectionView");
            ContainerForUpdateCheck = this.FindByName<global::Xamarin.Forms.Frame>("ContainerForUpdateCheck");
            BusyIndicatorUpdateCheckPanel = this.FindByName<global::Xamarin.Forms.StackLayout>("BusyIndicatorUpdateCheckPanel");
            BusyIndicatorUpdateCheck = this.FindByName<global::Xamarin.Forms.ActivityIndicator>("BusyIndicatorUpdateCheck");
            FooterPanel = this.FindByName<global::Xamarin.Forms.StackLayout>("FooterPanel");
            CopyRightToDate2 = this.FindByName<global::Xamarin.Forms.Span>("CopyRightToDate2");
        }

        // Item template of the glossary list: running number, local word and English word.
        private DataTemplate CreateGlossaryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 6),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The binding path is the item itself and the source is the list, so the converter
                // gets the collection view as context to pick the row colour.
                itemGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)FindStaticResource("AlternatingListBackColor"), GlossaryCollectionView));
                // Fixed 32 units for the number, then the two word columns split the rest evenly,
                // e.g. 300 wide leaves 134 each.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                var indexLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(indexLabel, 0);
                // Bound the same way as the background: the converter receives the list as
                // parameter to derive the running number shown in the narrow first column.
                indexLabel.SetBinding(Label.TextProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)FindStaticResource("AutoIndexNumber"), GlossaryCollectionView));
                itemGrid.Children.Add(indexLabel);

                var oromoWordLabel = new Label
                {
                    Margin = new Thickness(3, 6),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(oromoWordLabel, 1);
                // Path names must match the WordPairs property names exactly, or the label
                // silently stays empty.
                oromoWordLabel.SetBinding(Label.TextProperty, new Binding("OromoWord"));
                itemGrid.Children.Add(oromoWordLabel);

                var englishWordLabel = new Label
                {
                    Margin = new Thickness(3, 6, 0, 6),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(englishWordLabel, 2);
                englishWordLabel.SetBinding(Label.TextProperty, new Binding("EnglishWord"));
                itemGrid.Children.Add(englishWordLabel);

                return itemGrid;
            });
        }

        /// <summary>
        /// Looks first in the page resources, then in the application resources, so a page-level
        /// key with the same name wins; returns null when neither has it.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            // Resources may be null on a page that declares none, hence the check before the
            // lookup.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
