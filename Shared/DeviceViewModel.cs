using System.Collections.ObjectModel;

namespace Shared
{
    /// <summary>
    /// View model of a device DTM's window: the connection state and the message log. The
    /// parameters are read when the device connects and released when it disconnects.
    /// </summary>
    public abstract class DeviceViewModel : ViewModelBase
    {
        private bool _isConnected;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                var changed = _isConnected != value;
                SetAndNotifyProperty(ref _isConnected, value);
                if (!changed)
                {
                    return;
                }
                if (value)
                {
                    Initialize();
                }
                else
                {
                    Release();
                }
            }
        }

        public ObservableCollection<Message> Messages { get; } = new ObservableCollection<Message>();

        public void AddMessage(string messageString, bool isError)
        {
            Messages.Add(new Message(messageString, isError));
        }

        /// <summary>
        /// Reads the device's parameters.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Drops the parameters read from the device.
        /// </summary>
        public abstract void Release();
    }
}
