using System;

using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using SmartCheck.Module.BusinessObjects;

namespace SmartCheck.Module.DatabaseUpdate
{
  public class Updater : ModuleUpdater
  {
    public Updater(IObjectSpace objectSpace, Version currentDBVersion) : base(objectSpace, currentDBVersion) { }

    /// <summary>
    /// Safe to run on every start, because Registration is created only when none exists.
    /// CommitChanges runs even when nothing was added.
    /// </summary>
    public override void UpdateDatabaseAfterUpdateSchema() {
      base.UpdateDatabaseAfterUpdateSchema();
      // Registration is hidden from navigation and may exist only once: the database gets it here.
      if (ObjectSpace.GetObjects<Registration>().Count == 0) {
        ObjectSpace.CreateObject<Registration>();
      }
      ObjectSpace.CommitChanges();
    }
  }
}
