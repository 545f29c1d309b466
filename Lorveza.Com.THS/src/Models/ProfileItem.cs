/*
 * List row whose only change notification is for IsProfileSelected; the other properties are plain
 * auto-properties, so a bound view does not refresh if they change after binding.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// One row of the profile switcher list.
    /// </summary>
    public class ProfileItem : INotifyPropertyChanged
    {
        #region Properties
        public int DbId { get; set; }
        public string FullName { get; set; }
        public int MemberId { get; set; }
        public string PreferredLanguageCode { get; set; }
        public string PreferredLanguageName { get; set; }
        public int LastSymptomRanking { get; set; }
        public AddedMember AddedUserObject { get; set; }

        private bool _isProfileSelected;
        public bool IsProfileSelected
        {
            get { return _isProfileSelected; }
            set
            {
                _isProfileSelected = value;
                // CallerMemberName supplies "IsProfileSelected", and the event fires on every set,
                // even when the value is unchanged.
                RaisePropertyChanged();
            }
        }
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            // The null-conditional call skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
