/*
 * Licence record with no logic beyond IsSelected, the only property that raises PropertyChanged;
 * IsActive and ExpiresAt are independent, so nothing here marks an expired licence inactive.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorveza.Com.THS.Models
{
    /// <summary>
    /// Windows licence record of the REST backend ("WinLicense"); IsSelected is the list check box.
    /// </summary>
    public class WinLicense : INotifyPropertyChanged
    {
        #region Properties
        public int Id { get; set; }
        public int RequestingMemberId { get; set; }
        public int LicenseeId { get; set; }
        /// <summary>
        /// Name texts sit beside LicenseeId and ProductId, as ProductName does below; nothing here
        /// keeps them in step with the ids.
        /// </summary>
        public string LicenseeName { get; set; }
        public string LicenseDeviceId { get; set; }
        public string LicenseDeviceInfo { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public bool IsActive { get; set; }
        public DateTimeOffset? ExpiresAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // CallerMemberName supplies "IsSelected"; the event fires on every set, even when
                // the value is unchanged.
                RaisePropertyChanged();
            }
        }
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            // Skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
