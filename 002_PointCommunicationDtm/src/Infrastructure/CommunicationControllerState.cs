/*
 * Lists controller communication states; the default value, zero, is CommunicationNotAllowed.
 */
namespace PointCommunication.Dtm.Infrastructure
{
    public enum CommunicationControllerState
    {
        CommunicationNotAllowed,
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }
}
