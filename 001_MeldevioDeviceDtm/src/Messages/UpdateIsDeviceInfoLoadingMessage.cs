/*
 * Same shape as UpdateIsAdditionalDeviceInfoLoadingMessage but for the main device info: one
 * immutable IsLoading flag set by the constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class UpdateIsDeviceInfoLoadingMessage : DtmEventMessage //Обновление загрузки информации об устройстве
    {
        [DataMember]
        public Boolean IsLoading { get; private set; }

        public UpdateIsDeviceInfoLoadingMessage(Boolean isLoading) : base()
        {
            this.IsLoading = isLoading;
        }
    }
}
