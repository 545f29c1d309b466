using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Lorveza.Com.THS.Views
{
    public partial class AdminPage : TabbedPage
    {
        private sealed partial class ef
        {
            /// <summary>
            /// Builds one row of the test list by hand: a StackLayout holding a four-column Grid
            /// with index, test name and result.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var container = new StackLayout();
                // Each row gets its own NameScope, so names registered inside one row do not
                // collide with other rows.
                NameScope.SetNameScope(container, new NameScope());
                container.Margin = new Thickness(0, 2, 0, 0);
                container.Padding = new Thickness(0);
                container.VerticalOptions = LayoutOptions.FillAndExpand;

                // Looked up by name through the parent scopes; null if no parent has
                // "TestItemContainer" registered, and the converters then get a null parameter.
                object testItemContainer = ResolveReference("TestItemContainer");

                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(12)
                };
                // Binds to the item itself ("."), with the container as parameter, so the
                // converter can find the item's position and return the alternating colour.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)ResolveResource("AlternatingListBackColor"), testItemContainer));
                // Column widths: 24 for the index, the rest for the name, 100 for the result, and
                // a 24-wide column left empty.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

                var indexLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(indexLabel, 0);
                // Also binds the whole item, passing the container so the converter can work out
                // the running number.
                indexLabel.SetBinding(Label.TextProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)ResolveResource("AutoIndexNumber"), testItemContainer));
                grid.Children.Add(indexLabel);

                var nameLabel = new Label
                {
                    Margin = new Thickness(12, 0),
                    Style = (Style)ResolveResource("SmallTextMenuLabelFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("TestName"));
                grid.Children.Add(nameLabel);

                var resultLabel = new Label
                {
                    Margin = new Thickness(12, 0),
                    Style = (Style)ResolveResource("SmallTextMenuLabelFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(resultLabel, 2);
                resultLabel.SetBinding(Label.TextProperty, new Binding("TestResult"));
                // Binds to this label's own Text, so the colour follows the displayed result;
                // "PassFailTestItems" is passed as the converter parameter.
                resultLabel.SetBinding(Label.TextColorProperty,
                    new Binding("Text", BindingMode.OneWay, (IValueConverter)ResolveResource("StringToColorConverter"), "PassFailTestItems", null, RelativeBindingSource.Self));
                grid.Children.Add(resultLabel);

                container.Children.Add(grid);
                return container;
            }

            private object ResolveReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Resources on the parents win over application resources; returns null when the key
            /// is found nowhere, and the casts above then receive null.
            /// </summary>
            private object ResolveResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;

                return null;
            }
        }
    }
}
