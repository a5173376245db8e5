/*
 * Base class for bindable models: SetProperty writes a backing field and raises PropertyChanged
 * only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Symbols.Helpers
{
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// When the name is left out, the compiler fills propertyName with the name of the calling
        /// property.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // Uses the type's default equality, so an equal value returns false and fires neither
            // onChanged nor PropertyChanged. The callback runs before the event, so handlers
            // already see its effects.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
