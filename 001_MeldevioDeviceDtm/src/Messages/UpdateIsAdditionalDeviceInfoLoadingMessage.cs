/*
 * Event carrying one flag about additional device info loading; the flag is fixed by the
 * constructor and serialized through its private setter.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class UpdateIsAdditionalDeviceInfoLoadingMessage : DtmEventMessage //Обновление загрузки дополнительной информации об устройстве
    {
        [DataMember]
        public bool IsLoading { get; private set; }

        public UpdateIsAdditionalDeviceInfoLoadingMessage(bool isLoading) : base()
        {
            this.IsLoading = isLoading;
        }
    }
}
