/*
 * A data-contract response message whose only added member is the serialized Result flag set by
 * its constructor.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Infrastructure
{
  [DataContract]
  public sealed class GoOnlineResponseMessage : DtmResponseMessage
  {
    #region Properties

    [DataMember]
    public bool Result;

    #endregion Properties



    public GoOnlineResponseMessage(bool result)
    {
      Result = result;
    }
  }
}
