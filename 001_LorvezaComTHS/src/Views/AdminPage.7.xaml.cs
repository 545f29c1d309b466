namespace Lorveza.Com.THS.Views
{
    using System.Linq;
    using Lorveza.Com.THS.Behaviors;
    using Lorveza.Com.THS.Models;
    using Lorveza.Com.THS.ViewModels;
    using Xamarin.Forms;

    public partial class AdminPage: TabbedPage
    {
        private sealed partial class LicenseItemTemplate
        {
            /// <summary>
            /// Builds one row as an 8-column grid: two fixed 6-unit gutters at the edges, a 32-unit
            /// checkbox column, then star columns for licensee, product, device id, device info and
            /// active flag. The star weights sum to 1.0, so each weight is that column's share of
            /// the remaining width.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var tapGesture = new TapGestureRecognizer( )
                {
                    NumberOfTapsRequired = 1
                };
                // Row views have the list item as their BindingContext, so the command is looked
                // up on the nearest ancestor whose BindingContext is an AdminPageViewModel, not on
                // the item.
                tapGesture.SetBinding( TapGestureRecognizer.CommandProperty,
                    new Binding( "ListItemTapped", source: new RelativeBindingSource( RelativeBindingSourceMode.FindAncestorBindingContext, typeof( AdminPageViewModel ) ) ) );
                // "." passes the row's own item, so the tap command receives the tapped licence.
                tapGesture.SetBinding( TapGestureRecognizer.CommandParameterProperty, new Binding( "." ) );

                var grid =
                new Grid
                {
                    RowSpacing        = 1,
                    Margin            = new Thickness( 0, 6, 0, 6 ),
                    Padding           = new Thickness( 0 ),
                    BackgroundColor   = Color.PowderBlue,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                    {
                        tapGesture
                    },

                    ColumnDefinitions = 
                    { 
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "6"    ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "32"   ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.2*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.1*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.3*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.3*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.1*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "6"    ) }
                    }
                };

                // The checkbox change is forwarded as a command so the view model sees each
                // selection change together with the item it belongs to.
                var checkedBehavior = new EventToCommandBehavior()
                {
                    EventName = nameof( CheckBox.CheckedChanged )
                };
                // The source here is resolved once, when the template is loaded. It is the element
                // named "ViewModel" on the first AdminPage in parentValues. If no AdminPage is
                // found, the source is null and the binding falls back to the row's own
                // BindingContext.
                checkedBehavior.SetBinding( EventToCommandBehavior.CommandProperty,
                    new Binding( "ListCheckedChangedCommand", source: parentValues.OfType<AdminPage>().FirstOrDefault()?.FindByName( "ViewModel" ) ) );
                checkedBehavior.SetBinding( EventToCommandBehavior.CommandParameterProperty, new Binding( "." ) );

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Behaviors =
                    {
                        checkedBehavior
                    },
                    VerticalOptions = LayoutOptions.Center,
                    Color           = Color.RoyalBlue
                };
                Grid.SetColumn( checkBox, 1 );
                // TwoWay keeps IsSelected on the licence in step with the checkbox in both
                // directions. Setting IsSelected from code therefore also raises CheckedChanged
                // and runs the command.
                checkBox.SetBinding( CheckBox.IsCheckedProperty, nameof( WinLicense.IsSelected ), BindingMode.TwoWay );
                grid.Children.Add( checkBox );

                var licenseeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( licenseeLabel, 2 );
                // A dynamic resource is used so the style is looked up at runtime and follows
                // later changes to the "ListItemDetailTextStyle" resource.
                licenseeLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                licenseeLabel.SetBinding( Label.TextProperty, nameof( WinLicense.LicenseeName ) );
                grid.Children.Add( licenseeLabel );

                var productLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( productLabel, 3 );
                productLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                productLabel.SetBinding( Label.TextProperty, nameof( WinLicense.ProductName ) );
                grid.Children.Add( productLabel );

                var deviceIdLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( deviceIdLabel, 4 );
                deviceIdLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                deviceIdLabel.SetBinding( Label.TextProperty, nameof( WinLicense.LicenseDeviceId ) );
                grid.Children.Add( deviceIdLabel );

                var deviceInfoLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( deviceInfoLabel, 5 );
                deviceInfoLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                deviceInfoLabel.SetBinding( Label.TextProperty, nameof( WinLicense.LicenseDeviceInfo ) );
                grid.Children.Add( deviceInfoLabel );

                var activeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( activeLabel, 6 );
                activeLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                // IsActive is bound straight to Text without a converter, so the label shows the
                // value's default string form.
                activeLabel.SetBinding( Label.TextProperty, nameof( WinLicense.IsActive ) );
                grid.Children.Add( activeLabel );

                return grid;
            }
        }
    }
}
