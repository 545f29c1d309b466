using Lorveza.Com.THS.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views {
    public partial class AdminPage : TabbedPage {
        private DataTemplate CreateLogItemTemplate() {
            // The factory runs once per realised cell, so every row gets its own views, spans and
            // bindings.
            return new DataTemplate(() => {
                var severityLabel = new Label {
                    Margin = new Thickness(3, 0),
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)FindStaticResource("SmallerTextLabelFontStyle"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                severityLabel.SetBinding(Label.TextProperty, "LogSeverity");

                var severityBox = new StackLayout();
                // Background colour comes from the severity string through the converter, with
                // "LogSeverity" also passed as converter parameter.
                severityBox.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("LogSeverity", BindingMode.OneWay,
                        (IValueConverter)FindStaticResource("StringToColorConverter"), "LogSeverity"));
                severityBox.Children.Add(severityLabel);

                var dateSpan = new Span();
                dateSpan.SetBinding(Span.TextProperty, "LogDateTime");
                var tagSpan = new Span { FontAttributes = FontAttributes.Bold };
                tagSpan.SetBinding(Span.TextProperty, "LogTagName");
                var descriptionSpan = new Span();
                descriptionSpan.SetBinding(Span.TextProperty, "LogDescription");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(dateSpan);
                // Literal spaces sit between the bound spans so date, tag and description don't
                // run together.
                formattedText.Spans.Add(new Span { Text = " " });
                formattedText.Spans.Add(tagSpan);
                formattedText.Spans.Add(new Span { Text = " " });
                formattedText.Spans.Add(descriptionSpan);

                var messageLabel = new Label {
                    Style = (Style)FindStaticResource("SmallerTextLabelFontStyle"),
                    FormattedText = formattedText
                };

                // Horizontal row: the badge sits to the left of the message text.
                var row = new StackLayout {
                    Margin = new Thickness(0, 3),
                    Orientation = StackOrientation.Horizontal
                };
                row.Children.Add(severityBox);
                row.Children.Add(messageLabel);

                return new ViewCell { View = row };
            });
        }

        /// <summary>
        /// Looks up a resource by key in this page's dictionary first, then in the application's;
        /// returns null when neither has it, so the casts at the call sites yield null rather than
        /// throwing.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }
    }
}
