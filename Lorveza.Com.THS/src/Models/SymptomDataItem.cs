/*
 * A display row flattened from a report and its member, with some member fields in other types:
 * Gender and IsInPublicContact are strings and the birth date is reduced to an int Age. Only
 * IsSelected and IsAssessedYesNo raise PropertyChanged, so changes to any other property after
 * binding do not reach the view.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// One row of the clinicians' listing: a reported symptom joined with its member. Names shared
    /// with ReportedSymptom match, so a row clones into a report.
    /// </summary>
    public class SymptomDataItem : INotifyPropertyChanged
    {
        #region Properties
        public int Id { get; set; }
        public int MemberId { get; set; }
        public string AnonymizedId { get; set; }
        public string TelNumber { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// String here, whereas Member.Gender is a byte.
        /// </summary>
        public string Gender { get; set; }
        public int Age { get; set; }
        public double Weight { get; set; }
        public double Height { get; set; }
        public string Occupation { get; set; }
        public string Setting { get; set; }
        public int AilmentCode { get; set; }
        public double LocationLatitude { get; set; }
        public double LocationLongitude { get; set; }
        /// <summary>
        /// String here, whereas Member.IsInPublicContact is a bool.
        /// </summary>
        public string IsInPublicContact { get; set; }
        public string ReportedOn { get; set; }
        public int HealthCenterId { get; set; }
        /// <summary>
        /// Text kept beside HealthCenterId; nothing here keeps the two in step.
        /// </summary>
        public string HealthCenter { get; set; }
        public long PatientStatusFlags { get; set; }
        public long DiagnosisFlags { get; set; }
        public long PermissionFlags { get; set; }
        public string ReportedOnUi { get; set; }
        public int SymptomRanking { get; set; }
        public string SymptomCheckList { get; set; }
        public bool IsAssessed { get; set; }
        public string ColorCodingInfo { get; set; }
        /// <summary>
        /// AssessedAtBy has no counterpart on ReportedSymptom, so it does not carry over when a row
        /// is cloned into a report; it shares its name with AssessmentNote.AssessedAtBy.
        /// </summary>
        public string AssessedAtBy { get; set; }
        public string AssessmentLinkGuid { get; set; }
        public int AssessedRiskFactor { get; set; }
        public DateTimeOffset? AssessedAt { get; set; }
        public bool IsDemo { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged();
            }
        }

        private string _isAssessedYesNo;
        /// <summary>
        /// A separate text field beside the bool IsAssessed; setting either one leaves the other
        /// unchanged.
        /// </summary>
        public string IsAssessedYesNo
        {
            get { return _isAssessedYesNo; }
            set
            {
                _isAssessedYesNo = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
