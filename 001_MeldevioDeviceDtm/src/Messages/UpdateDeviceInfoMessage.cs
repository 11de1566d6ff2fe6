/*
 * Event carrying a DeviceInfo from Meldevio.Device.Dtm.ParametersViewModel, fixed once by the
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;
using Meldevio.Device.Dtm.ParametersViewModel;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class UpdateDeviceInfoMessage : DtmEventMessage //Обновление информации об устройстве
    {
        [DataMember]
        public DeviceInfo DeviceInfo { get; private set; }

        public UpdateDeviceInfoMessage(DeviceInfo deviceInfo) : base()
        {
            // Rejects null, so every locally built message has device info; deserialized instances
            // bypass this check.
            this.DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
        }
    }
}
