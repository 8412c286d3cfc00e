// Stand-in for the DevExpress skin namespaces that the skin library imports; it uses nothing in
// them. A namespace needs a type to be seen from another assembly.
namespace DevExpress.Skins
{
    internal static class NamespaceMarker { }
}

namespace DevExpress.LookAndFeel
{
    internal static class NamespaceMarker { }
}

namespace DevExpress.Utils.Paint
{
    internal static class NamespaceMarker { }
}
