using Lorveza.Com.THS.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorveza.Com.THS.ViewModels
{
    /// <summary>
    /// One row of the message list: the stored message with its viewed and selected state.
    /// </summary>
    public class LocalMessageViewModel : LocalMessage, INotifyPropertyChanged
    {
        private bool _isSelected;

        public bool IsViewed { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
