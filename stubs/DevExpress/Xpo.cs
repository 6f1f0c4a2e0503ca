// Stands in for DevExpress XPO (DevExpress.Xpo): Session as an in-memory unit of work that keeps its
// objects, XPCollection<T>, and the mapping attributes. There is no database behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.Xpo
{
  /// <summary>
  /// Session keeps every registered object in a list with no storage behind it. CommitTransaction
  /// only calls OnSaving on each object while IsObjectsSaving is set. XPCollection copies the
  /// matching objects when it is built.
  /// </summary>
  public class Session
  {
    private readonly List<BaseObject> objects = new List<BaseObject>();

    public bool IsObjectsLoading { get; protected set; }
    public bool IsObjectsSaving { get; private set; }

    internal void Register(BaseObject obj) => objects.Add(obj);

    public IEnumerable<T> Query<T>() => objects.OfType<T>();

    public void CommitTransaction()
    {
      IsObjectsSaving = true;
      try { foreach (BaseObject obj in objects.ToArray()) obj.OnSaving(); }
      finally { IsObjectsSaving = false; }
    }
  }

  public class XPCollection<T> : List<T>
  {
    public XPCollection(Session session) : this(session, session.Query<T>()) { }
    public XPCollection(Session session, IEnumerable<T> originalCollection) : base(originalCollection) { Session = session; }
    public Session Session { get; }
  }

  public class SizeAttribute : Attribute { public SizeAttribute(int size) { Size = size; } public int Size { get; } }
  public class NonPersistentAttribute : Attribute { }
  public class PersistentAttribute : Attribute { public PersistentAttribute(string mapTo) { MapTo = mapTo; } public string MapTo { get; } }
  public class PersistentAliasAttribute : Attribute { public PersistentAliasAttribute(string aliasExpression) { AliasExpression = aliasExpression; } public string AliasExpression { get; } }
}
