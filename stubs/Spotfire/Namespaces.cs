// Stands in for host API namespaces that the parts import but take no type from yet; each holds
// only this marker so that the imports resolve.
namespace Spotfire.Dxp.Application.Filters { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Application.Panels { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Framework { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Framework.InformationModel { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Framework.Settings { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Framework.ApplicationModel.Settings { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Data.Import.Excel { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Data.Import.Text { internal static class NamespaceMarker { } }
namespace Spotfire.Dxp.Framework.Authorization { internal static class NamespaceMarker { } }
