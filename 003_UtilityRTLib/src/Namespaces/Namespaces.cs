// Namespaces that the program imports and that hold nothing of their own yet: a namespace of a
// referenced assembly exists only through a type.
namespace UtilityRTLib.Exceptions { internal static class NamespaceMarker { } }
namespace UtilityRTLib.Printer { internal static class NamespaceMarker { } }
namespace UtilityRTLib.DataTypes { internal static class NamespaceMarker { } }
namespace UtilityRTLib.Model { internal static class NamespaceMarker { } }
namespace UtilityRTLib.Libri { internal static class NamespaceMarker { } }
namespace UtilityRTLib.PrinterUtilities.PrinterUtilities { internal static class NamespaceMarker { } }
