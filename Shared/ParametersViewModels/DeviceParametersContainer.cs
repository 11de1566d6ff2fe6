namespace Shared.ParametersViewModels
{
    /// <summary>
    /// Holds one set of device parameters for binding; a new set replaces the old one whole.
    /// </summary>
    public class DeviceParametersContainer<T> : ViewModelBase
    {
        private T _deviceParameters;

        public T DeviceParameters
        {
            get { return _deviceParameters; }
            set { SetAndNotifyProperty(ref _deviceParameters, value); }
        }
    }
}
