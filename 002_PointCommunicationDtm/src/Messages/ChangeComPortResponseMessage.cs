namespace PointCommunication.Dtm.Messages
{
    using Fdt.Dtm;

    /// <summary>
    /// Empty acknowledgement sent back after the COM port name is stored.
    /// </summary>
    public class ChangeComPortResponseMessage : DtmResponseMessage
    {
        public ChangeComPortResponseMessage()
        {
        }
    }
}
