using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Shared
{
    /// <summary>
    /// Base of the bindable parameter and view model classes: change notification and the
    /// validation that data binding asks for through IDataErrorInfo.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Binding asks for the error of each property; Validate gives it, null meaning valid.
        /// </summary>
        public string this[string columnName] => Validate(columnName);

        public string Error => null;

        public virtual string Validate(string property)
        {
            return null;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for the given property, the calling one
        /// by default.
        /// </summary>
        protected void SetAndNotifyProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
