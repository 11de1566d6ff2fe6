/*
 * Holds a single IsLoading flag. Setting it always raises PropertyChanged, even when the value is
 * unchanged, so a bound UI can show a busy state.
 */
using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    public class LoadingStatus : INotifyPropertyChanged
    {
        #region Private Parameters

        private bool _isLoading;

        #endregion

        #region Public Parameters

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLoading")); }
        }

        #endregion
    }
}
