// Stand-in for plug-in namespaces the scripts only import (using com.zxing; using com.google.zxing; using HSVPicker;) and never use a type from.
namespace com.zxing { internal static class NamespaceMarker { } }
namespace com.google.zxing { internal static class NamespaceMarker { } }
namespace HSVPicker { internal static class NamespaceMarker { } }
