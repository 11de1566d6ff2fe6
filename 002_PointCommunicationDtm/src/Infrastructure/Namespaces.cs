// These namespaces are imported by CommunicationControllerWithChannels.cs and
// DeviceModelWithChannels.cs, but no type of them is part of this DTM. C# has no empty
// namespaces, so each holds one marker.
namespace PointCommunication.Dtm.Infrastructure.Communication { internal static class NamespaceMarker { } }
namespace PointCommunication.Dtm.Infrastructure.Messages.Parameters { internal static class NamespaceMarker { } }
