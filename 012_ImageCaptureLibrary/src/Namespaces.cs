// Namespaces that files of this part import without using a type from them. A namespace is only
// seen when it holds a type, so each holds this one internal marker.
namespace ImageCaptureLibrary.DataLayer { internal static class NamespaceMarker { } }
namespace ImageCaptureLibrary.Views { internal static class NamespaceMarker { } }
namespace LanviZa.Client { internal static class NamespaceMarker { } }
namespace FecpakG2DataSync.Models { internal static class NamespaceMarker { } }
