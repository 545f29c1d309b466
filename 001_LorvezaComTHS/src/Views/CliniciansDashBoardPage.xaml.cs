using System;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CliniciansDashBoardPage : TabbedPage
    {
        public CliniciansDashBoardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void: exceptions here are not seen by the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Hidden on every appearance, before the view model loads.
            Shell.SetTabBarIsVisible(this,false);
            Profile.ShowInHeader(ProfileToolBarItem, false);
            // ViewModel is the BindingContext instance named in XAML, so the bindings and these
            // calls share one object.
            await ViewModel.OnPageAppearing();
        }
       protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            await ViewModel.OnPageDisappearing();
        }
    }
}
