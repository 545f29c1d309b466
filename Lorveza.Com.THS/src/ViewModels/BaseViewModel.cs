/*
 * Gives view models shared change notification: each setter passes its backing field to
 * SetProperty, which stores a differing value, runs the optional callback and raises
 * PropertyChanged named after the calling property. IsBusy, BusyMessage and Title start as false
 * and empty strings, never null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorveza.Com.THS.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, busy flag with its message, and page title.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string busyMessage = string.Empty;
        public string BusyMessage
        {
            get { return busyMessage; }
            set { SetProperty(ref busyMessage, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        // Stores the value and raises PropertyChanged only when it differs from the stored one.
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // Uses the default comparer for T, so setting IsBusy true when it is already true
            // returns false with no callback and no event.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // Runs after the field holds the new value but before listeners hear of it.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
