using System;

using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AdminPage : TabbedPage
    {
        /// <summary>
        /// Resource lookups below use Application.Current.Resources by key and cast directly, so
        /// the style and converter keys must be defined at application level or the page throws
        /// when a cell is built.
        /// </summary>
        public AdminPage()
        {
            // InitializeComponent must run first so that SupportRequestList exists before its
            // ItemTemplate is assigned.
            InitializeComponent();
            // The template is built in code so that each generated cell gets its own pair of
            // MenuItems wired to this page's handler. The factory runs once per realised cell, so
            // anything created here is per row, not shared.
            SupportRequestList.ItemTemplate = new DataTemplate(() =>
            {
                var MenuItem = new MenuItem();
                MenuItem.Clicked += ContextMenu_Clicked;
                // Binding to "." sets the parameter to the whole row item rather than one of its
                // properties, which is what ContextMenu_Clicked expects.
                MenuItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                MenuItem.Text = "action support request";

                var dmenuItem = new MenuItem();
                dmenuItem.Clicked += ContextMenu_Clicked;
                dmenuItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                dmenuItem.Text = "delete support request";

                var viewCell = new ViewCell();
                viewCell.ContextActions.Add(MenuItem);
                viewCell.ContextActions.Add(dmenuItem);

                viewCell.View = new StackLayout()
                {
                    BackgroundColor= Color.FromRgba(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1),
                    Children =
                    {
                        new Grid()
                        {   
                            // Column order here must match the column indexes passed to
                            // PlaceInColumn below: 0 image, 1 date, 2 centre, 3 type, 4 details, 5
                            // member, 6 app version, 7 phone, 8 e-mail, 9 device, 10 permissions.
                            ColumnDefinitions =             new ColumnDefinitionCollection()
                            {
                                new ColumnDefinition {
                                    // The first column has a fixed width to hold the 20-unit
                                    // selection image plus its 6-unit left margin; the other ten
                                    // share the remaining width in proportion to their star
                                    // values, which total 1.0, so for example the details column
                                    // gets 0.20 of what is left.
                                    Width = new GridLength(24, GridUnitType.Absolute),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.08, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.20, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.06, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.08, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.08, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                            },
                            Children =
                            {
                                PlaceInColumn(new Image {
                                    Margin = new Thickness(6, 0, 0, 0),
                                    HeightRequest = 20,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = 20,
                                }, 0, Image.SourceProperty, new Binding("BindingContext.ItemSelectionImage")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 1, Label.TextProperty, new Binding("DateTimeRequestPosted", BindingMode.OneWay, (IValueConverter)Application.Current.Resources["DateTimeToStringConverter"], "yyMMdd")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 2, Label.TextProperty, new Binding("HealthCenter")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 3, Label.TextProperty, new Binding("SupportRequestType")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 4, Label.TextProperty, new Binding("SupportRequestInfo")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 5, Label.TextProperty, new Binding("MemberIdFrom")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 6, Label.TextProperty, new Binding("AppVersionString")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 7, Label.TextProperty, new Binding("TelNumber")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6),
                                    TextColor = Color.Black, 
                                    VerticalTextAlignment = (TextAlignment)(new TextAlignmentConverter()).ConvertFromInvariantString("Start"), 
                                }, 8, Label.TextProperty, new Binding("Email")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6),
                                    TextColor = Color.Black, 
                                    VerticalTextAlignment = (TextAlignment)(new TextAlignmentConverter()).ConvertFromInvariantString("Start"), 
                                }, 9, Label.TextProperty, new Binding("DeviceId")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6),
                                    TextColor = Color.Black, 
                                    VerticalTextAlignment = (TextAlignment)(new TextAlignmentConverter()).ConvertFromInvariantString("Start"), 
                                }, 10, Label.TextProperty, new Binding("PermissionFlags")),
                            },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.PowderBlue,
                            Margin = new Thickness(0, 1, 0, 0),
                        },
                    },
                };
                return viewCell;
            });
        }

        /// <summary>
        /// Sets the grid column and the binding in one expression so each child can be declared
        /// inline in the Children initializer. Returns the same view it was given.
        /// </summary>
        static View PlaceInColumn(View view, int column, BindableProperty property, BindingBase binding)
        {
            // The attached column property is read by whichever Grid the view is added to; an
            // index past the last definition places the view in the last column.
            Grid.SetColumn(view, column);
            view.SetBinding(property, binding);
            return view;
        }

        /// <summary>
        /// Both context menu items share this handler and are told apart only by their text. It is
        /// async void because event handlers must return void.
        /// </summary>
        async void ContextMenu_Clicked(object sender, System.EventArgs e)
        {
            // CommandParameter is bound to the row's own data item, so this is the tapped
            // SupportRequest; the "as" cast yields null if the list is ever bound to items of
            // another type, and that null is passed on unchecked.
            var item = ((MenuItem)sender).CommandParameter as SupportRequest;
            // The menu text doubles as the action key, so each case label must match its
            // MenuItem.Text exactly; renaming one without the other makes the click fall through
            // the switch and do nothing.
            var actionType = ((MenuItem)sender).Text;
            switch (actionType)
            {
                case "action support request":


                    // BindingContext must be an AdminPageViewModel by the time a menu is clicked,
                    // otherwise this cast throws inside an async void handler, where the exception
                    // cannot be caught by the caller.
                    var fake = (AdminPageViewModel)BindingContext;
                    await fake.Handle(item,null,false);
                    break;
                case "delete support request":
                    ((AdminPageViewModel)BindingContext).DeleteRecord(item);
                    break;
            }
        }

    }
}
