/*
 * Modal page that shows a wait message whose title and extra text bind to the page's own
 * properties, so setting MessageTitle or ExtraMessage raises PropertyChanged and updates the text
 * on screen. The constructor decides whether the user sees a dismiss button or a wait label.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PleaseWaitModalPage : ContentPage, INotifyPropertyChanged
    {
        string messageTitle = string.Empty;
        string extraMessage = string.Empty;

        public PleaseWaitModalPage(bool showDismissButton)
        {
            InitializeComponent();
            // Binding to itself lets the XAML bindings read MessageTitle and ExtraMessage from
            // this page.
            BindingContext = this;
            // Exactly one of the button and the label is visible.
            DismissButton.IsVisible = showDismissButton;
            PleaseWaitLabel.IsVisible = !showDismissButton;
        }

        public string MessageTitle
        {
            get => messageTitle;

            set
            {
                messageTitle = value;
                RaisePropertyChanged();
            }
        }

        public string ExtraMessage
        {
            get => extraMessage;

            set
            {
                extraMessage = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "MessageTitle".
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private async void DismissButton_Clicked(object sender, EventArgs e)
        {
            // Pops the top modal page of the main page's navigation, without animation.
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
    }
}
