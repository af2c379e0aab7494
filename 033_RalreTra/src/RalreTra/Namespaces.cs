// Namespaces that files of the lab parts import without using a type from them. A namespace is
// only seen by another assembly when it holds a type, so each holds this one internal marker.
namespace RalreTra.Ebus { internal static class NamespaceMarker { } }
namespace RalreTra.EntityFractory { internal static class NamespaceMarker { } }
namespace RalreTra.Events { internal static class NamespaceMarker { } }
namespace RalreTra.ExtensionMethods { internal static class NamespaceMarker { } }
namespace RalreTra.Messaging { internal static class NamespaceMarker { } }
namespace RalreTra.Misc { internal static class NamespaceMarker { } }
namespace RalreTra.SharedClasses { internal static class NamespaceMarker { } }
namespace RalreTra.ViewModels.Filters { internal static class NamespaceMarker { } }
