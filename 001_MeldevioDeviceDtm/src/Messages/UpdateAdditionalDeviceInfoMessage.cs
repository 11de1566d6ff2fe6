/*
 * Event pushing an AdditionalDeviceInfo value that is set once at construction; the private setter
 * stops later replacement.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;
using Shared.ParametersViewModels;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class UpdateAdditionalDeviceInfoMessage : DtmEventMessage //Обновление дополнительной информации об устройстве
    {
        [DataMember]
        public AdditionalDeviceInfo AdditionalDeviceInfo { get; private set; }

        public UpdateAdditionalDeviceInfoMessage(AdditionalDeviceInfo additionalDeviceInfo) : base()
        {
            // The null guard runs only here; DataContractSerializer skips constructors when
            // deserializing, so received copies are not checked.
            this.AdditionalDeviceInfo = additionalDeviceInfo ?? throw new ArgumentNullException(nameof(additionalDeviceInfo));
        }
    }
}
