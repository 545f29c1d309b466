/*
 * Holds one reported symptom, with its patient and assessment details, for display in a list. The
 * plain auto-properties do not raise change notifications. SymptomsFlags, IsSelected and
 * IsAssessedYesNo do raise them, through SetProperty. The constructor sets the two selection icon
 * paths according to the platform, and ItemSelectionImage picks between them from IsSelected each
 * time it is read.
 */
using System;
using System.Net.Http;
using Lorveza.Com.THS.Settings;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS.ViewModels
{
    public class SymptomViewModel : BaseViewModel
    {
        /// <summary>
        /// The source record is kept alongside the flattened fields below; nothing in this class
        /// copies values between them.
        /// </summary>
        public ReportedSymptom ReportedSymptomObject { get; set; }

        public int Id { get; set; }
        public int MemberId { get; set; }

        public string FirstName { set; get; }
        public string SecondName { set; get; }
        public string LastName { set; get; }

        public string TelNumber { get; set; }

        public int Age { get; set; }
        public string Gender { get; set; }

        public double Weight { get; set; }
        public double Height { get; set; }

        public double LocationLatitude { get; set; }
        public double LocationLongitude { get; set; }

        public string Occupation { get; set; }
        public string Setting { get; set; }
        public string IsInPublicContact { get; set; }
        public string HealthCenter { get; set; }

        public string AilmentName { get; set; }


        public string ReportedOn { get; set; }
        public int SymptomRank { get; set; }
        public string SymptomCheckList { get; set; }

        public string AssessmentLinkGuid { get; set; }

        public bool IsAssessed { get; set; }
        public string ColorCodingInfo { get; set; }

        public int AssessedRiskFactor { get; set; }
        public string AssessedAtBy { get; set; }
        public DateTimeOffset? AssessedAt { get; set; }


        private readonly string SelectedIconImageUri;
        private readonly string UnSelectedIconImageUri;

        public SymptomViewModel()
        {
            // On UWP the icons are addressed under the Assets/Icons folder; other platforms use
            // the bare file name.
            if (Device.RuntimePlatform == "UWP")
            {
                SelectedIconImageUri = "Assets/Icons/selected.png";
                UnSelectedIconImageUri = "Assets/Icons/unselected.png";
            }
            else
            {
                SelectedIconImageUri = "selected.png";
                UnSelectedIconImageUri = "unselected.png";
            }

            // Starts as an empty collection rather than null, so bindings and callers can
            // enumerate it straight away.
            symptomsFlags = new ObservableCollection<SymptomsFlagsObject>();
        }

        /// <summary>
        /// Worked out on each read: IsSelected true gives the selected icon path, and false gives
        /// the unselected one.
        /// </summary>
        public string ItemSelectionImage
        {
            get
            {
                if (IsSelected)
                    return SelectedIconImageUri;

                return UnSelectedIconImageUri;
            }
        }

        private ObservableCollection<SymptomsFlagsObject> symptomsFlags;
        public ObservableCollection<SymptomsFlagsObject> SymptomsFlags
        {
            get => symptomsFlags;
            set => SetProperty(ref symptomsFlags, value);
        }

        private bool isselected;
        public bool IsSelected
        {
            get => isselected;
            set => SetProperty(ref isselected, value);
        }

        private string _isAssessedYesNo;
        public string IsAssessedYesNo
        {
            get => _isAssessedYesNo;
            set => SetProperty(ref _isAssessedYesNo, value);
        }
    }    
}
