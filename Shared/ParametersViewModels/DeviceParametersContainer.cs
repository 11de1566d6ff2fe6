namespace Shared.ParametersViewModels
{
    /// <summary>
    /// Holds one set of device parameters for binding; a new set replaces the old one whole.
    /// IsLoading is set while a request for these parameters is on its way to the device.
    /// </summary>
    public class DeviceParametersContainer<T> : ViewModelBase
    {
        private T _deviceParameters;
        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetAndNotifyProperty(ref _isLoading, value); }
        }

        public T DeviceParameters
        {
            get { return _deviceParameters; }
            set { SetAndNotifyProperty(ref _deviceParameters, value); }
        }
    }
}
