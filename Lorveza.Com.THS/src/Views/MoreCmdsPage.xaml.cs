/*
 * Drives a single page that shows one of several sections chosen by the "cmd" Shell query value:
 * app information, device information, an update check or a bilingual word glossary, or it
 * forwards to AdminPage. Shell stores the query value through NavigationParameter before the page
 * appears. OnAppearing then hides every section and reveals only the one matching that value, so a
 * reused page never keeps the previous visit's section. The glossary list is built once per page
 * instance and rebound in a new order whenever a sort label is tapped. The update section runs
 * CheckForUpdate, which navigates back to the menu route when it finishes.
 */
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Tips;
using Lorveza.Com.THS.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views {
    [QueryProperty(nameof(NavigationParameter), "cmd")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreCmdsPage : ContentPage {
        /// <summary>
        /// Glossary entries for this page instance; null until the first glossary visit builds it,
        /// after which both sort orders read from this same list.
        /// </summary>
        private List<WordPairs> glossaryList;

        /// <summary>
        /// Receives the value returned by TipMessage.ShowTip after the glossary section is
        /// revealed.
        /// </summary>
        private bool isTipShown = false;

        /// <summary>
        /// Unescaped "cmd" value; OnAppearing compares it exactly against "about", "device",
        /// "update", "glossary" and "admin", and any other value, including null, shows no section.
        /// </summary>
        private string navigationParameter;
        
        /// <summary>
        /// Re-entry guard for CheckForUpdate; a second call returns at once while this is true.
        /// </summary>
        private bool isWorking;

        /// <summary>
        /// Filled by Shell through the QueryProperty attribute before OnAppearing runs; the value
        /// is percent-decoded, so an escaped query such as "glossary%20" arrives as "glossary " and
        /// then matches no branch.
        /// </summary>
        public string NavigationParameter {
            get {
                return navigationParameter;
            }
            set {
                // Uri.UnescapeDataString throws ArgumentNullException on null, so this setter
                // needs a non-null query value.
                navigationParameter = Uri.UnescapeDataString(value);
            }
        }

        /// <summary>
        /// Picks the run-count wording: a count of 1 uses AppRunOnce, 2 uses AppRunTwice, and any
        /// other count, including 0, is passed as the argument to AppRunNtimes, so 5 fills that
        /// format's placeholder with 5.
        /// </summary>
        public string AppRunTimesCount {
            get {
                string runTimesString;

                switch (AppSettings.AppRunTimesCount) {
                    case 1:
                        runTimesString = AppStrings.AppRunOnce;
                        break;

                    case 2:
                        runTimesString = AppStrings.AppRunTwice;
                        break;

                    default:
                        runTimesString = string.Format(AppStrings.AppRunNtimes, AppSettings.AppRunTimesCount);
                        break;
                }
                return runTimesString;
            }
        }

        /// <summary>
        /// Measured once, when the page object is created, because field initializers run before
        /// the constructor body; later appearances of the same page show this same figure.
        /// GC.GetTotalMemory(false) reads the managed heap without forcing a collection, and
        /// ToMegaByte turns the byte count into the displayed text.
        /// </summary>
        private readonly string memUsage = GC.GetTotalMemory(false).ToMegaByte(true);

        /// <summary>
        /// The item template is attached only after InitializeComponent, because
        /// CreateGlossaryItemTemplate reads GlossaryCollectionView and page resources that the XAML
        /// load sets up.
        /// </summary>
        public MoreCmdsPage() {
            InitializeComponent();
            GlossaryCollectionView.ItemTemplate = CreateGlossaryItemTemplate();
        }

        /// <summary>
        /// Runs on every appearance as async void, so exceptions from the awaited calls are not
        /// returned to a caller. Each branch sets its own Title and visible section; the glossary
        /// and admin branches leave FooterPanel hidden.
        /// </summary>
        protected override async void OnAppearing() {
            base.OnAppearing();

            // Hidden here and restored in OnDisappearing, so the two overrides must stay paired.
            Shell.SetTabBarIsVisible(this, false);

            // Reset before choosing a branch, because the same page instance can be shown again
            // with a different cmd value.
            ContainerForAppAbout.IsVisible = false;
            ContainerForDeviceInfo.IsVisible = false;
            ContainerForUpdateCheck.IsVisible = false;
            ContainerForGlossary.IsVisible = false;
            FooterPanel.IsVisible = false;

            // On UWP the content panel gets a fixed requested width of 500; other platforms keep
            // the XAML layout.
            if (Device.RuntimePlatform == "UWP") {
                ContentPanel.WidthRequest = 500;
            }
            
            // Only admin mode shows this label, and its text is the same fixed sentence in every
            // case.
            DebugReleaseVersionInfo.IsVisible = AppSettings.IsAdminModeEnabled;
            DebugReleaseVersionInfo.Text = "This is Release code.";

            CopyRightToDate1.Text = DateTime.Now.ToString("yyyy");
            CopyRightToDate2.Text = DateTime.Now.ToString("yyyy");

            if (NavigationParameter == "about") {
                FooterPanel.IsVisible = true;

                Title = AppStrings.AboutThisApp;

                ContainerForAppAbout.IsVisible = true;

                AppRunTimesCountLabel.Text = AppRunTimesCount;
                // The stored install time is turned into text by Calendar.DateTimeString and
                // placed into the AppInstalledDateTime format.
                AppInstalledAtLabel.Text = string.Format(AppStrings.AppInstalledDateTime, Calendar.DateTimeString(AppSettings.DateTimeAppInstalled));

            } else if (NavigationParameter == "device") {
                FooterPanel.IsVisible = true;

                // Gets the platform ITelephoneInfo implementation; the null-conditional call
                // yields null when none is registered. The lookups below require the dictionary to
                // contain all five keys, because the indexer throws KeyNotFoundException for a
                // missing key.
                var dictDet = DependencyService.Get<ITelephoneInfo>()?.GetMoreInfo();

                Title = AppStrings.AboutThisDevice;

                ContainerForDeviceInfo.IsVisible = true;

                DeviceOperatingSystem.Text = App.DeviceOsAndVer;
                // Builds the display text from the size, a double quote used as an inch mark, a
                // space and then the resolution.
                DeviceDisplaySize.Text = $"{App.DisplaySize}\" {App.DisplayRes}";
                DeviceModel.Text = App.DeviceModel;
                // Shows the figure captured when the page was constructed, not a fresh reading.
                DeviceMemoryUsage.Text = memUsage;

                TelephoneNumber.Text = dictDet["PhoneNumber"];
                MobileType.Text = dictDet["PhoneType"];
                NetworkTypeData.Text = dictDet["NetworkTypeData"];
                NetworkTypeVoice.Text = dictDet["NetworkTypeVoice"];
                MobileServiceProvider.Text = dictDet["SimOperatorName"];
                // The address text comes from Network.Current.GetIPv4Address, separately from the
                // telephone dictionary.
                IpAddress.Text = Network.Current.GetIPv4Address();

            } else if (NavigationParameter == "update") {
                // The update panel stays visible while CheckForUpdate runs, and that method
                // navigates away once the check completes.
                FooterPanel.IsVisible = true;
                ContainerForUpdateCheck.IsVisible = true;

                await CheckForUpdate();
            } else if (NavigationParameter == "glossary") {
                // The glossary section sets only the title and the list; the footer stays hidden.
                Title = AppStrings.OromoTechTerms;

                // Built and bound only on the first glossary visit of this page instance; later
                // visits keep the existing ItemsSource, including any sort order chosen by
                // tapping.
                if (glossaryList == null) {
                    InitGlossaryList();
                    // Waits 200 ms after building the list and before binding it.
                    await Task.Delay(200);
                    // The first order is by OromoWord using the default culture-aware string
                    // comparer, which compares letters before case; for example "Adooleessa" sorts
                    // before "akeekachiisa" because d comes before k, even though one starts with
                    // a capital.
                    GlossaryCollectionView.ItemsSource = new ObservableCollection<WordPairs>(glossaryList.OrderBy(x => x.OromoWord));
                }

                ContainerForGlossary.IsVisible = true;

                // After the list is visible, the page waits two seconds and then asks for the tip
                // whose key is the text "SortingGlossary", in the active profile's preferred
                // language.
                await Task.Delay(2000);
                isTipShown = await TipMessage.ShowTip(nameof(Tip.SortingGlossary), App.ActiveProfile.PreferredLanguage);

            } else if (NavigationParameter == "admin") {
                // Pushes AdminPage onto this page's navigation stack; no section is revealed and
                // the title is left as it was.
                await Navigation.PushAsync(new AdminPage());
            }
        }

        /// <summary>
        /// Undoes the tab-bar hiding from OnAppearing and clears any prompt shown through AppShell.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();
            Shell.SetTabBarIsVisible(this, true);
            AppShell.HidePrompt();
        }

        /// <summary>
        /// Pops the current Shell stack back to its root, then switches to the absolute
        /// "//MoreMenuPage" route; the pop is awaited before the route change starts.
        /// </summary>
        private async Task GoBack() {
            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.GoToAsync("//MoreMenuPage");
        }


        /// <summary>
        /// Opens the configured information URL with Xamarin.Essentials Browser.
        /// </summary>
        private async void OpenWebButton_Clicked(object sender, EventArgs e) {
            await Browser.OpenAsync(CONSTANT.APP_MORE_INFO_URL);
        }

        /// <summary>
        /// Builds a mailto URI from the support address; TryOpenAsync reports false when nothing
        /// can handle the URI instead of throwing, and its result is not used here.
        /// </summary>
        private async void AppSupportEmail_Tapped(object sender, EventArgs e) {
            await Launcher.TryOpenAsync(new Uri($"mailto:{AppStrings.AppSupportEmail}"));
        }

        /// <summary>
        /// Replaces glossaryList with a fixed set of word pairs. Entry order here does not matter,
        /// because every binding sorts the list first. Some EnglishWord values hold several
        /// meanings separated by commas, and the English sort uses the whole string, so "device,
        /// tool" sorts under d.
        /// </summary>
        private void InitGlossaryList() {
            glossaryList = new List<WordPairs> {
                new WordPairs {
                    OromoWord = "yooyyaa",
                    EnglishWord = "hello"
                },
                new WordPairs {
                    OromoWord = "arifachiisaa",
                    EnglishWord = "emergency"
                },
                new WordPairs {
                    OromoWord = "wiirtuu",
                    EnglishWord = "center"
                },
                new WordPairs {
                    OromoWord = "fayyaa",
                    EnglishWord = "health"
                },
                new WordPairs {
                    OromoWord = "ko",
                    EnglishWord = "my"
                },
                new WordPairs {
                    OromoWord = "ittisuu",
                    EnglishWord = "prevent"
                },
                new WordPairs {
                    OromoWord = "qinddii",
                    EnglishWord = "settings"
                },
                new WordPairs {
                    OromoWord = "caalii",
                    EnglishWord = "more"
                },
                new WordPairs {
                    OromoWord = "qoodadhu",
                    EnglishWord = "share"
                },
                new WordPairs {
                    OromoWord = "cufi",
                    EnglishWord = "close"
                },
                new WordPairs {
                    OromoWord = "hika",
                    EnglishWord = "meaning"
                },
                new WordPairs {
                    OromoWord = "jecchoota",
                    EnglishWord = "words"
                },
                new WordPairs {
                    OromoWord = "waayee",
                    EnglishWord = "about"
                },
                new WordPairs {
                    OromoWord = "gabbuusi",
                    EnglishWord = "download"
                },
                new WordPairs {
                    OromoWord = "baradhu",
                    EnglishWord = "learn"
                },
                new WordPairs {
                    OromoWord = "meeshaa",
                    EnglishWord = "device, tool"
                },
                new WordPairs {
                    OromoWord = "gorsa",
                    EnglishWord = "tip"
                },
                new WordPairs {
                    OromoWord = "eyyen",
                    EnglishWord = "yes"
                },
                new WordPairs {
                    OromoWord = "lakkii",
                    EnglishWord = "no"
                },
                new WordPairs {
                    OromoWord = "filuu fi",
                    EnglishWord = "select (to)"
                },
                new WordPairs {
                    OromoWord = "tuqi",
                    EnglishWord = "touch, tap"
                },
                new WordPairs {
                    OromoWord = "dhokate",
                    EnglishWord = "hidden"
                },
                new WordPairs {
                    OromoWord = "ammomsa",
                    EnglishWord = "update"
                },
                new WordPairs {
                    OromoWord = "qooqa",
                    EnglishWord = "language"
                },
                new WordPairs {
                    OromoWord = "daansisi",
                    EnglishWord = "enable"
                },
                new WordPairs {
                    OromoWord = "Amajjii",
                    EnglishWord = "January"
                },
                new WordPairs {
                    OromoWord = "Guraandhala",
                    EnglishWord = "February"
                },
                new WordPairs {
                    OromoWord = "Bitooteessa",
                    EnglishWord = "March"
                },
                new WordPairs {
                    OromoWord = "Elba",
                    EnglishWord = "April"
                },
                new WordPairs {
                    OromoWord = "Caamsa",
                    EnglishWord = "May"
                },
                new WordPairs {
                    OromoWord = "Waxabbajjii",
                    EnglishWord = "June"
                },
                new WordPairs {
                    OromoWord = "Adooleessa",
                    EnglishWord = "July"
                },
                new WordPairs {
                    OromoWord = "Hagayya",
                    EnglishWord = "August"
                },
                new WordPairs {
                    OromoWord = "Qaammee",
                    EnglishWord = "Qaammee (13th month)"
                },
                new WordPairs {
                    OromoWord = "Fuulbana",
                    EnglishWord = "September"
                },
                new WordPairs {
                    OromoWord = "Onkololeessa",
                    EnglishWord = "October"
                },
                new WordPairs {
                    OromoWord = "Sadaasa",
                    EnglishWord = "November"
                },
                new WordPairs {
                    OromoWord = "Muddee",
                    EnglishWord = "December"
                },
                new WordPairs {
                    OromoWord = "Wiixata",
                    EnglishWord = "Monday"
                },
                new WordPairs {
                    OromoWord = "Qibxata",
                    EnglishWord = "Tuesday"
                },
                new WordPairs {
                    OromoWord = "Roobii",
                    EnglishWord = "Wednsday"
                },
                new WordPairs {
                    OromoWord = "Kamisa",
                    EnglishWord = "Thursday"
                },
                new WordPairs {
                    OromoWord = "Jimaata",
                    EnglishWord = "Friday"
                },
                new WordPairs {
                    OromoWord = "Sanbata",
                    EnglishWord = "Saturday"
                },
                new WordPairs {
                    OromoWord = "Dilbata",
                    EnglishWord = "Sunday"
                },
                new WordPairs {
                    OromoWord = "deeggarru",
                    EnglishWord = "help (each other)"
                },
                new WordPairs {
                    OromoWord = "kanaa",
                    EnglishWord = "this (of)"
                },
                new WordPairs {
                    OromoWord = "kana",
                    EnglishWord = "this"
                },
                new WordPairs {
                    OromoWord = "nama",
                    EnglishWord = "person"
                },
                new WordPairs {
                    OromoWord = "dari, idahi",
                    EnglishWord = "add"
                },
                new WordPairs {
                    OromoWord = "biraa, biroo",
                    EnglishWord = "another"
                },
                new WordPairs {
                    OromoWord = "qarqaaru",
                    EnglishWord = "help (to)"
                },
                new WordPairs {
                    OromoWord = "galme",
                    EnglishWord = "record"
                },
                new WordPairs {
                    OromoWord = "uumii",
                    EnglishWord = "create"
                },
                new WordPairs {
                    OromoWord = "uumifi",
                    EnglishWord = "create for"
                },
                new WordPairs {
                    OromoWord = "faaraa",
                    EnglishWord = "well-being, health"
                },
                new WordPairs {
                    OromoWord = "galatoomi",
                    EnglishWord = "thank you"
                },
                new WordPairs {
                    OromoWord = "guyyaa",
                    EnglishWord = "day"
                },
                new WordPairs {
                    OromoWord = "guyyaa guyyaan",
                    EnglishWord = "daily, day-by-day"
                },
                new WordPairs {
                    OromoWord = "umrii ",
                    EnglishWord = "age"
                },
                new WordPairs {
                    OromoWord = "sirrii",
                    EnglishWord = "correct (straight)"
                },
                new WordPairs {
                    OromoWord = "miti",
                    EnglishWord = "not"
                },
                new WordPairs {
                    OromoWord = "bifoo",
                    EnglishWord = "version"
                },
                new WordPairs {
                    OromoWord = "cufuu",
                    EnglishWord = "close (to), exit (to)"
                },
                new WordPairs {
                    OromoWord = "murttesittee?",
                    EnglishWord = "sure?, decided?"
                },
                new WordPairs {
                    OromoWord = "ilaali ",
                    EnglishWord = "check"
                },
                new WordPairs {
                    OromoWord = "ammoomsuu",
                    EnglishWord = "update (to)"
                },
                new WordPairs {
                    OromoWord = "silkiihabshaala",
                    EnglishWord = "smartphone"
                },
                new WordPairs {
                    OromoWord = "daruu",
                    EnglishWord = "add (to)"
                },
                new WordPairs {
                    OromoWord = "ittisu",
                    EnglishWord = "defend (to), prevent (to)"
                },
                new WordPairs {
                    OromoWord = "qoodachuu",
                    EnglishWord = "sharing"
                },
                new WordPairs {
                    OromoWord = "tooftaa",
                    EnglishWord = "method"
                },
                new WordPairs {
                    OromoWord = "yaadachiisa",
                    EnglishWord = "note, notice"
                },
                new WordPairs {
                    OromoWord = "eeyyama",
                    EnglishWord = "consent, permission"
                },
                new WordPairs {
                    OromoWord = "heeyyama",
                    EnglishWord = "permission, consent"
                },
                new WordPairs {
                    OromoWord = "malee",
                    EnglishWord = "without"
                },
                new WordPairs {
                    OromoWord = "fuullee",
                    EnglishWord = "explicit"
                },
                new WordPairs {
                    OromoWord = "qabssii",
                    EnglishWord = "connection"
                },
                new WordPairs {
                    OromoWord = "qindoome",
                    EnglishWord = "setup, installed"
                },
                new WordPairs {
                    OromoWord = "deegaraa",
                    EnglishWord = "support"
                },
                new WordPairs {
                    OromoWord = "marxxa baasuu",
                    EnglishWord = "finalise (to)"
                },
                new WordPairs {
                    OromoWord = "xummuruu",
                    EnglishWord = "finish (to)"
                },
                new WordPairs {
                    OromoWord = "doggora",
                    EnglishWord = "error"
                },
                new WordPairs {
                    OromoWord = "sirnaata ",
                    EnglishWord = "system"
                },
                new WordPairs {
                    OromoWord = "sirnaata hojjii",
                    EnglishWord = "operating system"
                },
                new WordPairs {
                    OromoWord = "hangii",
                    EnglishWord = "size"
                },
                new WordPairs {
                    OromoWord = "qaaba",
                    EnglishWord = "memory"
                },
                new WordPairs {
                    OromoWord = "dhiyeessaa",
                    EnglishWord = "provider"
                },
                new WordPairs {
                    OromoWord = "tajajila",
                    EnglishWord = "service"
                },
                new WordPairs {
                    OromoWord = "teessoo",
                    EnglishWord = "address"
                },
                new WordPairs {
                    OromoWord = "erggoolee ",
                    EnglishWord = "messages"
                },
                new WordPairs {
                    OromoWord = "GDh",
                    EnglishWord = "DoB (Date of Birth), Guyyaa Dhalootaa"
                },
                new WordPairs {
                    OromoWord = "fayyadamaa ",
                    EnglishWord = "user"
                },
                new WordPairs {
                    OromoWord = "eenyummaa",
                    EnglishWord = "identity"
                },
                new WordPairs {
                    OromoWord = "kirtaasa",
                    EnglishWord = "card"
                },
                new WordPairs {
                    OromoWord = "kirtaasa eenyummaa (KE)",
                    EnglishWord = "identity card (ID)"
                },
                new WordPairs {
                    OromoWord = "ulfina",
                    EnglishWord = "weight"
                },
                new WordPairs {
                    OromoWord = "dheerina ",
                    EnglishWord = "height, length"
                },
                new WordPairs {
                    OromoWord = "doggora qabssii",
                    EnglishWord = "connection error"
                },
                new WordPairs {
                    OromoWord = "magaalaa ",
                    EnglishWord = "town"
                },
                new WordPairs {
                    OromoWord = "aanaa",
                    EnglishWord = "district"
                }, 
                new WordPairs {
                    OromoWord = "godina",
                    EnglishWord = "zone"
                },
                new WordPairs {
                    OromoWord = "dukkaa",
                    EnglishWord = "store (as in App Store)"
                },
                new WordPairs {
                    OromoWord = "edaasa",
                    EnglishWord = "summary"
                },
                new WordPairs {
                    OromoWord = "sanduuqa",
                    EnglishWord = "box (as in checkbox)"
                },
                new WordPairs {
                    OromoWord = "barreeffama",
                    EnglishWord = "text, text entry"
                },
                new WordPairs {
                    OromoWord = "gabaasa guyyoo",
                    EnglishWord = "daily report"
                },
                new WordPairs {
                    OromoWord = "shoddaa",
                    EnglishWord = "display window, screen window"
                },
                new WordPairs {
                    OromoWord = "akkayya",
                    EnglishWord = "model"
                },
                new WordPairs {
                    OromoWord = "taaguu",
                    EnglishWord = "install (to)"
                },
                new WordPairs {
                    OromoWord = "taaga",
                    EnglishWord = "installation"
                },
                new WordPairs {
                    OromoWord = "maqaafaayidaa",
                    EnglishWord = "username, user name"
                },
                new WordPairs {
                    OromoWord = "maqaaduree",
                    EnglishWord = "title"
                },
                new WordPairs {
                    OromoWord = "deeggarssa",
                    EnglishWord = "support"
                },
                new WordPairs {
                    OromoWord = "ogummaa",
                    EnglishWord = "technical"
                },
                new WordPairs {
                    OromoWord = "gaafadhu",
                    EnglishWord = "ask, request"
                },
                new WordPairs {
                    OromoWord = "akeekachiisa",
                    EnglishWord = "warning"
                },
                new WordPairs {
                    OromoWord = "lakkaddaa",
                    EnglishWord = "code"
                }
            };
        }
        
        /// <summary>
        /// Re-sorts the glossary according to which sort label was tapped. It relies on
        /// glossaryList already being built by a glossary visit, and on the tapped label having
        /// FormattedText with at least one span.
        /// </summary>
        private void SortBy_Tapped(object sender, EventArgs e) {
            var lbl = sender as Label;
            // Any sender that is not a Label is ignored.
            if (lbl == null) return;

            // Only TappedEventArgs events go on to re-sort.
            if (!(e is TappedEventArgs eTapped)) return;

            // string.Contains is an ordinal, case-sensitive match: a first span containing "Oromo"
            // sorts by OromoWord, while "oromo" or any other text falls through to the English
            // order.
            if (lbl.FormattedText.Spans[0].Text.Contains("Oromo")) {
                // Each tap builds a new ObservableCollection and replaces ItemsSource, so the item
                // templates are applied again to the reordered items.
                GlossaryCollectionView.ItemsSource = new ObservableCollection<WordPairs>(glossaryList.OrderBy(x => x.OromoWord));

            } else {
                GlossaryCollectionView.ItemsSource = new ObservableCollection<WordPairs>(glossaryList.OrderBy(x => x.EnglishWord));
            }
        }

        /// <summary>
        /// Runs the update check with a busy indicator shown and then returns to the menu.
        /// isWorking blocks overlapping calls, for example when the page appears again while a
        /// check is still pending.
        /// </summary>
        private async Task CheckForUpdate() {
            if (isWorking) return;

            // The panel around the indicator is shown before the scope starts and hidden again
            // inside it.
            BusyIndicatorUpdateCheckPanel.IsVisible = true;

            // BusyIndicatorUpdateCheck is wrapped in an ActivityIndicatorScope, with true and 1000
            // as its other arguments, for the length of the block.
            using (new ActivityIndicatorScope(BusyIndicatorUpdateCheck, true, 1000)) {
                isWorking = true;

                // Waits 200 ms before calling Check.ForUpdate(true).
                await Task.Delay(200);

                await Check.ForUpdate(true);

                // The panel is hidden and the guard cleared before navigating, so a later visit to
                // the update section can start a new check.
                BusyIndicatorUpdateCheckPanel.IsVisible = false;

                isWorking = false;

                // Leaving through GoBack triggers OnDisappearing, which restores the tab bar.
                await GoBack();
            }
        }

        /// <summary>
        /// Loads this page's XAML and then fills each named element field by its XAML name. Every
        /// string below must match an x:Name in the XAML, because FindByName returns null for an
        /// unknown name.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // The XAML must be loaded first, because the FindByName lookups below search the
            // element tree it creates.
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
            // The factory runs once for each row the CollectionView creates, so every row gets its
            // own grid and labels.
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 6),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Row background is bound to the item itself, passing it through the
                // AlternatingListBackColor converter with the CollectionView as the converter
                // parameter.
                itemGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)FindStaticResource("AlternatingListBackColor"), GlossaryCollectionView));
                // Column 0 is fixed at 32 units for the running number. The two 0.5-star columns
                // split the remaining width equally, so a 332-unit row leaves 300 units, or 150
                // for each word column.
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
                // The index text is also bound to the whole item, through the AutoIndexNumber
                // converter with the CollectionView as the parameter.
                indexLabel.SetBinding(Label.TextProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)FindStaticResource("AutoIndexNumber"), GlossaryCollectionView));
                itemGrid.Children.Add(indexLabel);

                var oromoWordLabel = new Label
                {
                    Margin = new Thickness(3, 6),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(oromoWordLabel, 1);
                // Binding paths are plain strings, so renaming OromoWord or EnglishWord on
                // WordPairs would silently leave these labels empty.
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
        /// Looks up a resource in the page's own dictionary first and then in the application's,
        /// and returns null when neither has the key. Callers cast the result to IValueConverter,
        /// so a missing key gives the binding no converter and the bound item is passed on
        /// unconverted.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
