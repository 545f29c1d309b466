/*
 * Backs the settings page. A hidden tap-and-hold counter toggles demo mode, and a command restores
 * hidden tips and refreshes the clinical admin panel. Every seventh tap-and-hold switches demo
 * mode off or on, but enabling is refused when more than three added profiles exist.
 */
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Tips;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lorveza.Com.THS.ViewModels
{
    public class SettingsPageViewModel: BaseViewModel
    {
        public ICommand TapHoldCommand { get; set; }
        /// <summary>
        /// Counts only gestures flagged as holds; plain taps neither add to the count nor reset it.
        /// </summary>
        private int tapHoldCount = 0;



        public SettingsPageViewModel()
        {
            TapHoldCommand = new Command<object>(OnTapAndHold);
            App.IsTapHoldEvent = false;
        }

        public async void OnTapAndHold(object obj)
        {
            if (App.IsTapHoldEvent)
            {
                tapHoldCount++;

                // The counter goes back to 0, so the next toggle needs another seven holds.
                if (tapHoldCount == 7)
                {
                    tapHoldCount = 0;

                    if (AppSettings.IsDemoModeEnabled)
                    {
                        AppSettings.IsDemoModeEnabled = false;
                        await Application.Current.MainPage.DisplayAlert("Demo mode is disabled.", "", AppStrings.OK);
                    }
                    else
                    {
                        // A count above 3 means 4 or more added users, which matches the alert
                        // text.
                        if (await DbLocalAddedMembers.Instance.GetProfileCount() > 3)
                        {
                            await Application.Current.MainPage.DisplayAlert("Demo mode cannot be enabled if added users are 4 or more.", "", AppStrings.OK);
                        }
                        else
                        {
                            AppSettings.IsDemoModeEnabled = true;
                            await Application.Current.MainPage.DisplayAlert("Demo mode is enabled.", "", AppStrings.OK);
                        }                            
                    }
                }
            }
            App.IsTapHoldEvent = false;
        }

        public ICommand RestoreHiddenTipMessages {
            get
            {
                // A new command object is built each time this property is read.
                return new Command<string>(async (arg) =>
                {
                    await TipMessage.Restore();
                    // Restore returns early on a null tip list before it clears this flag, so the
                    // flag is also cleared here before the panel visibility is worked out.
                    AppSettings.IsClinicalAdminReminderHidden = false;
                    this.IsClinicalAdminInfoPanelVisible = AppSettings.IsClinicalAdmin && !AppSettings.IsClinicalAdminReminderHidden;
                });
            }
        }

        private bool _isClinicalAdminInfoPanelVisible;
        public bool IsClinicalAdminInfoPanelVisible
        {
            get => _isClinicalAdminInfoPanelVisible;
            set => SetProperty(ref _isClinicalAdminInfoPanelVisible, value);
        }

    }
}
