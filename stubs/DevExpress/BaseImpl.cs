// Stands in for DevExpress.Persistent.BaseImpl (XAF's business class library): BaseObject with the
// XPO PersistentBase members SmartCheck.Module calls (Session, IsLoading, IsSaving, AfterConstruction,
// SetPropertyValue raising PropertyChanged), the audit trail kept in the session, and the classes
// SmartCheck.Module names only in typeof or as a property type.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl
{
  public enum OidInitializationMode { OnSaving, AfterConstruction }

  public class BaseObject : INotifyPropertyChanged
  {
    public static OidInitializationMode OidInitializationMode { get; set; } = OidInitializationMode.OnSaving;

    public BaseObject(Session session)
    {
      Session = session;
      session.Register(this);
      if (!session.IsObjectsLoading) AfterConstruction();
    }

    public Session Session { get; }
    public Guid Oid { get; private set; }
    public bool IsLoading => Session.IsObjectsLoading;
    public bool IsSaving => Session.IsObjectsSaving;

    public event PropertyChangedEventHandler PropertyChanged;

    public virtual void AfterConstruction()
    {
      if (OidInitializationMode == OidInitializationMode.AfterConstruction) Oid = Guid.NewGuid();
    }

    protected internal virtual void OnSaving()
    {
      if (Oid == Guid.Empty) Oid = Guid.NewGuid();
    }

    protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
    {
      if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
      T oldValue = propertyValueHolder;
      propertyValueHolder = newValue;
      // Each changed value, unless the session is loading, at once adds an audit item holding the
      // object itself; in XPO, SetPropertyValue writes no audit data, which XAF's audit trail
      // service records instead.
      if (!IsLoading) new AuditDataItemPersistent(Session, this, propertyName, oldValue, newValue);
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      return true;
    }
  }

  public class AuditDataItemPersistent : BaseObject
  {
    public AuditDataItemPersistent(Session session) : base(session) { }
    internal AuditDataItemPersistent(Session session, object auditedObject, string propertyName, object oldValue, object newValue) : base(session)
    {
      AuditedObject = auditedObject; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue; ModifiedOn = DateTime.Now;
    }
    public object AuditedObject { get; private set; }
    public string PropertyName { get; private set; }
    public object OldValue { get; private set; }
    public object NewValue { get; private set; }
    public DateTime ModifiedOn { get; private set; }
  }

  public class AuditedObjectWeakReference
  {
    public static XPCollection<AuditDataItemPersistent> GetAuditTrail(Session session, object auditedObject) =>
      new XPCollection<AuditDataItemPersistent>(session, session.Query<AuditDataItemPersistent>().Where(a => a.AuditedObject == auditedObject));
  }

  /// <summary>
  /// These classes have no members beyond the constructor, unlike XAF's, whose FileData, for one,
  /// carries a file name and content.
  /// </summary>
  public class ReportDataV2 : BaseObject { public ReportDataV2(Session session) : base(session) { } }
  public class ModelDifference : BaseObject { public ModelDifference(Session session) : base(session) { } }
  public class ModelDifferenceAspect : BaseObject { public ModelDifferenceAspect(Session session) : base(session) { } }
  public class FileData : BaseObject { public FileData(Session session) : base(session) { } }
  public class FileAttachmentBase : BaseObject { public FileAttachmentBase(Session session) : base(session) { } }
  public class Analysis : BaseObject { public Analysis(Session session) : base(session) { } }
  public class HCategory : BaseObject { public HCategory(Session session) : base(session) { } }
}
