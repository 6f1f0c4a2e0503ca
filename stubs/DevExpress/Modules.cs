// Stands in for the XAF modules that SmartCheckModule requires (named only in typeof): empty modules.
namespace DevExpress.ExpressApp.SystemModule { public class SystemModule : ModuleBase { } }
namespace DevExpress.ExpressApp.AuditTrail { public class AuditTrailModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Objects { public class BusinessClassLibraryCustomizationModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Chart { public class ChartModule : ModuleBase { } }
namespace DevExpress.ExpressApp.CloneObject { public class CloneObjectModule : ModuleBase { } }
namespace DevExpress.ExpressApp.ConditionalAppearance { public class ConditionalAppearanceModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Office { public class OfficeModule : ModuleBase { } }
namespace DevExpress.ExpressApp.PivotChart { public class PivotChartModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.PivotGrid { public class PivotGridModule : ModuleBase { } }
namespace DevExpress.ExpressApp.ReportsV2 { public class ReportsModuleV2 : ModuleBase { } }
namespace DevExpress.ExpressApp.TreeListEditors { public class TreeListEditorsModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.Validation { public class ValidationModule : ModuleBase { } }
namespace DevExpress.ExpressApp.ViewVariantsModule { public class ViewVariantsModule : ModuleBase { } }
