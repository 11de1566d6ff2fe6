using Meldevio.Device.Dtm;

namespace Meldevio.Dtm.UserInterface.Pi001Ui
{
    /// <summary>
    /// The assembly number and polling address to write to the device.
    /// </summary>
    public class AdditionalDeviceSettings
    {
        public AssemplyNumberInput AssemblyNumberInput { get; } = new AssemplyNumberInput();

        public byte PollingAddressToWrite { get; set; }
    }
}
