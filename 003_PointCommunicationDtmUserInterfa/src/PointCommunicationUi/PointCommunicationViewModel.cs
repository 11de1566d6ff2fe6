/*
 * Holds the state the port view binds to: the connection flag, the list of available ports, the
 * selected port and the command that applies it. `IsConnected` and `AvailableComPorts` raise
 * `PropertyChanged` on every set, even when the value is unchanged. `SelectedComPort` raises none;
 * it is written by the view and read by `ChangeComPort`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace PointCommunication.Dtm.UserInterface.PointCommunicationUi
{
    public class PointCommunicationViewModel : INotifyPropertyChanged
    {
        private readonly PointCommunicationFunction _function;
        private bool _isConnected;
        private List<string> _availableComPorts;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            }
        }

        public string SelectedComPort { get; set; }

        public List<string> AvailableComPorts
        {
            get { return _availableComPorts; }
            set
            {
                _availableComPorts = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableComPorts)));
            }
        }

        public RelayCommand SetComPortCommand { get; }

        public PointCommunicationViewModel(PointCommunicationFunction function)
        {
            // A null function throws at once, so the command below always has a target.
            _function = function ?? throw new ArgumentNullException(nameof(function));

            // The command parameter is ignored; execution simply forwards to `ChangeComPort`.
            SetComPortCommand = new RelayCommand(_ => _function.ChangeComPort(), null);
            // Starts as an empty list so the view binds to a non-null list before the first scan
            // fills it.
            AvailableComPorts = new List<string>();
        }
    }
}
