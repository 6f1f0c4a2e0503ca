// Stands in for DevExpress XAF (DevExpress.ExpressApp): the host that loads a module. XafApplication
// adds the required modules, calls Setup and CustomizeTypesInfo, and runs the modules' updaters
// against an in-memory object space (IObjectSpace over an XPO Session).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp
{
  /// <summary>
  /// XafApplication hosts modules in memory. Setup adds each missing required module type; the loop
  /// re-reads Modules.Count, so an added module brings in its own requirements. Setup then calls
  /// each module's Setup, registers the exported types, and calls CustomizeTypesInfo.
  /// CheckCompatibility runs each module's updaters in list order over one shared object space and
  /// commits once at the end.
  /// </summary>
  public interface IObjectSpace
  {
    T CreateObject<T>();
    IList<T> GetObjects<T>();
    void CommitChanges();
  }

  public class ModuleBase : Component
  {
    public List<Type> AdditionalExportedTypes { get; } = new List<Type>();
    public List<Type> RequiredModuleTypes { get; } = new List<Type>();
    public XafApplication Application { get; private set; }

    public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) => new ModuleUpdater[0];
    public virtual void Setup(XafApplication application) { Application = application; }
    public virtual void CustomizeTypesInfo(ITypesInfo typesInfo) { }

    // The module's own persistent classes plus its AdditionalExportedTypes.
    public IEnumerable<Type> GetExportedTypes() => AdditionalExportedTypes.Concat(
      GetType().Assembly.GetTypes().Where(t => typeof(BaseObject).IsAssignableFrom(t) && !t.IsAbstract));
  }

  public class XafApplication
  {
    private readonly Session database = new Session();
    /// <summary>
    /// In this stub the module versions live only in this dictionary, so every new application runs
    /// its updaters from 0.0.0.0. XAF keeps them in the database's ModuleInfo records.
    /// </summary>
    private readonly Dictionary<Type, Version> versions = new Dictionary<Type, Version>();

    public List<ModuleBase> Modules { get; } = new List<ModuleBase>();
    public ITypesInfo TypesInfo { get; } = new TypesInfo();

    public IObjectSpace CreateObjectSpace() => new XPObjectSpace(database);

    public void Setup()
    {
      for (int i = 0; i < Modules.Count; i++)
        foreach (Type type in Modules[i].RequiredModuleTypes)
          if (!Modules.Any(m => m.GetType() == type)) Modules.Add((ModuleBase)Activator.CreateInstance(type));
      foreach (ModuleBase module in Modules) module.Setup(this);
      foreach (ModuleBase module in Modules)
        foreach (Type type in module.GetExportedTypes()) TypesInfo.RegisterEntity(type);
      foreach (ModuleBase module in Modules) module.CustomizeTypesInfo(TypesInfo);
    }

    // As XAF with DatabaseUpdateMode.UpdateDatabaseAlways: each module's updaters get the version
    // the database last saw for it (0.0.0.0 when new), then the database takes the module's version.
    public void CheckCompatibility()
    {
      IObjectSpace objectSpace = CreateObjectSpace();
      foreach (ModuleBase module in Modules)
      {
        Version fromDB = versions.TryGetValue(module.GetType(), out Version v) ? v : new Version(0, 0, 0, 0);
        List<ModuleUpdater> updaters = module.GetModuleUpdaters(objectSpace, fromDB).ToList();
        foreach (ModuleUpdater updater in updaters) updater.UpdateDatabaseBeforeUpdateSchema();
        foreach (ModuleUpdater updater in updaters) updater.UpdateDatabaseAfterUpdateSchema();
        versions[module.GetType()] = module.GetType().Assembly.GetName().Version;
      }
      objectSpace.CommitChanges();
    }
  }
}

namespace DevExpress.ExpressApp.DC
{
  public interface ITypesInfo
  {
    void RegisterEntity(Type type);
    IEnumerable<Type> PersistentTypes { get; }
    ICollection<PropertyInfo> CalculatedMembers { get; }
  }

  public class TypesInfo : ITypesInfo
  {
    private readonly List<Type> types = new List<Type>();
    public void RegisterEntity(Type type) { if (!types.Contains(type)) types.Add(type); }
    public IEnumerable<Type> PersistentTypes => types;
    public ICollection<PropertyInfo> CalculatedMembers { get; } = new List<PropertyInfo>();
  }
}

namespace DevExpress.ExpressApp.Updating
{
  public class ModuleUpdater
  {
    public ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion) { ObjectSpace = objectSpace; CurrentDBVersion = currentDBVersion; }
    protected IObjectSpace ObjectSpace { get; }
    protected Version CurrentDBVersion { get; }
    public virtual void UpdateDatabaseBeforeUpdateSchema() { }
    public virtual void UpdateDatabaseAfterUpdateSchema() { }
  }
}

namespace DevExpress.ExpressApp.Xpo
{
  public class XPObjectSpace : IObjectSpace
  {
    public XPObjectSpace(Session session) { Session = session; }
    public Session Session { get; }
    public T CreateObject<T>() => (T)Activator.CreateInstance(typeof(T), Session);
    public IList<T> GetObjects<T>() => new XPCollection<T>(Session);
    public void CommitChanges() => Session.CommitTransaction();
  }

  // Marks the [PersistentAlias] properties of the registered classes as calculated members.
  public static class CalculatedPersistentAliasHelper
  {
    public static void CustomizeTypesInfo(ITypesInfo typesInfo)
    {
      foreach (Type type in typesInfo.PersistentTypes)
        foreach (PropertyInfo property in type.GetProperties())
          if (property.IsDefined(typeof(PersistentAliasAttribute), false) && !typesInfo.CalculatedMembers.Contains(property))
            typesInfo.CalculatedMembers.Add(property);
    }
  }
}

namespace DevExpress.ExpressApp.Model
{
  public class ModelDefaultAttribute : Attribute
  {
    public ModelDefaultAttribute(string propertyName, string propertyValue) { PropertyName = propertyName; PropertyValue = propertyValue; }
    public string PropertyName { get; }
    public string PropertyValue { get; }
  }
}
