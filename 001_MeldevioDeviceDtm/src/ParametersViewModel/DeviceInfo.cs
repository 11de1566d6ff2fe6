/*
 * Plain holder for device identity, revision, software and hardware versions with their CRCs, HART
 * version, sensor-change flag and body type; it travels inside ReadDeviceInfoResponseMessage.
 */
using Meldevio.Device.Dtm.Enums;
using Shared.Enums;

namespace Meldevio.Device.Dtm.ParametersViewModel
{
    public class DeviceInfo
    {
        public DeviceId DeviceId { get; set; }
        public int Uid { get; set; }
        public byte DeviceRevision { get; set; }
        public byte SoftwareVersion { get; set; }
        public byte HardwareVersion { get; set; }
        public ushort SoftwareCrc { get; set; }
        public string MetrologicSoftwareVersion { get; set; }
        public ushort MetrologicSoftwareCrc { get; set; }
        public byte HartVersion { get; set; }
        public bool CanChangeSensor { get; set; }
        public BodyType BodyType { get; set; }
    }
}
