/*
 * Declares the application's XAF module. The constructor registers the framework modules it
 * depends on and the business classes it exports, and makes persistent objects get their Oid after
 * construction. The module supplies a database updater for version upgrades and adds calculated
 * persistent alias support when type info is customized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;

namespace SmartCheck.Module
{
  public sealed class SmartCheckModule : DevExpress.ExpressApp.ModuleBase
  {
    private System.ComponentModel.IContainer components = null;

    public SmartCheckModule()
    {
      InitializeComponent();
      DevExpress.Persistent.BaseImpl.BaseObject.OidInitializationMode = DevExpress.Persistent.BaseImpl.OidInitializationMode.AfterConstruction;
    }

    public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
      // Only this updater runs for the module, and it receives the version stored in the database
      // so it can decide which upgrade steps apply.
      ModuleUpdater updater = new DatabaseUpdate.Updater(objectSpace, versionFromDB);
      return new ModuleUpdater[] { updater };
    }
    public override void Setup(XafApplication application) {
      base.Setup(application);
    }
    public override void CustomizeTypesInfo(ITypesInfo typesInfo) {
      base.CustomizeTypesInfo(typesInfo);
      CalculatedPersistentAliasHelper.CustomizeTypesInfo(typesInfo);
    }
    /// <summary>
    /// Disposes the component container only on explicit disposal, then lets the base class release
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifference));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifferenceAspect));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.BaseObject));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.AuditDataItemPersistent));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.AuditedObjectWeakReference));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.FileData));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.FileAttachmentBase));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.Analysis));
      AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.HCategory));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.AuditTrail.AuditTrailModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Objects.BusinessClassLibraryCustomizationModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Chart.ChartModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.CloneObject.CloneObjectModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Office.OfficeModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotChart.PivotChartModuleBase));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotGrid.PivotGridModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ReportsV2.ReportsModuleV2));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.TreeListEditorsModuleBase));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Validation.ValidationModule));
      RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ViewVariantsModule.ViewVariantsModule));
    }
  }
}
