// Namespaces of the FDT framework that the DTM files import but take no type from. C# has no
// empty namespaces, so each holds one marker.
namespace Fdt.Datatypes { public static class NamespaceMarker { } }
namespace Fdt.Exceptions { public static class NamespaceMarker { } }
namespace Fdt.Frame.Ui { public static class NamespaceMarker { } }
namespace Fdt.Dtm.ConnectionPoint { public static class NamespaceMarker { } }
namespace Fdt.Dtm.Network.WithChannels { public static class NamespaceMarker { } }
namespace Fdt.Dtm.Network.Hart.Commands.Common { public static class NamespaceMarker { } }
namespace Fdt.Dtm.CommonComponent.Contract.Communication { public static class NamespaceMarker { } }
namespace Fdt.Dtm.CommonComponent.Contract.FileAccess { public static class NamespaceMarker { } }
namespace Fdt.Dtm.CommonComponent.Contract.Infrastructure { public static class NamespaceMarker { } }
namespace Fdt.Dtm.CommonComponent.Infrastructure.Topology.Dtm { public static class NamespaceMarker { } }
namespace Fdt.Dtm.CommonComponent.Infrastructure.Tracing { public static class NamespaceMarker { } }
namespace Fdt.Dtm.Topology { public static class NamespaceMarker { } }
