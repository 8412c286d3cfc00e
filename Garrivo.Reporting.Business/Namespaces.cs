// Namespaces that the programs import and that hold nothing yet; a namespace needs a type to be
// seen from another assembly.
namespace Garrivo.Common.Time
{
    internal static class NamespaceMarker { }
}

namespace Garrivo.Reporting.Business.UserControls.Popups
{
    internal static class NamespaceMarker { }
}

namespace Garrivo.Reporting.Business.Data.Commands
{
    internal static class NamespaceMarker { }
}
