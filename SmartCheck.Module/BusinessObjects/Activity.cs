/*
 * Records one weighing against a part. Assigning a Part copies its Minimum, Maximum and
 * TargetWeight into the activity, so later edits to the Part do not change recorded activities.
 * Actual is entered separately, and Deviation is derived from Target and Actual each time it is
 * read. Time is stamped when the object is first created, and the audit trail is fetched from the
 * session on demand.
 */
namespace SmartCheck.Module.BusinessObjects;

[DevExpress.Persistent.Base.DefaultClassOptions]
[DevExpress.Persistent.Base.NavigationItem("SmartCheck")]
[DevExpress.Persistent.Base.ImageName("Book")]
public class Activity : DevExpress.Persistent.BaseImpl.BaseObject {
	public Activity(DevExpress.Xpo.Session session) : base(session) { }

	/// <summary>
	/// XPO calls AfterConstruction only for newly created objects, not for ones loaded from the
	/// database, so Time is stamped once at creation and keeps its stored value afterwards.
	/// </summary>
	public override void AfterConstruction() {
		base.AfterConstruction();

		Time = System.DateTime.Now;
	}

	private DevExpress.Xpo.XPCollection<DevExpress.Persistent.BaseImpl.AuditDataItemPersistent> _AuditTrail;
	public DevExpress.Xpo.XPCollection<DevExpress.Persistent.BaseImpl.AuditDataItemPersistent> AuditTrail {
		get {
			// The audit trail is queried through AuditedObjectWeakReference on first access and
			// then cached in the field for the rest of this instance's life.
			if(_AuditTrail == null)
				_AuditTrail = DevExpress.Persistent.BaseImpl.AuditedObjectWeakReference.GetAuditTrail(Session, this);
			return _AuditTrail;
		}
	}

	private double _Actual;
	public double Actual {
		get => _Actual;
		set => SetPropertyValue("Actual", ref _Actual, value);
	}

	private string _Comments;

	/// <summary>
	/// Size(-1) maps Comments to an unlimited-length column.
	/// </summary>
	[DevExpress.Xpo.Size(-1)]
	public string Comments {
		get => _Comments;
		set => SetPropertyValue("Comments", ref _Comments, value);
	}

	/// <summary>
	/// The backing field is persisted under the column name Deviation, and the alias below lets
	/// criteria and sorting use that stored column.
	/// </summary>
	[DevExpress.Xpo.Persistent("Deviation")]
	private double _Deviation;

	[DevExpress.Xpo.PersistentAlias("_Deviation")]
	public double Deviation {
		get {
			// Deviation is recomputed as |Target - Actual| on every read and written into the
			// persisted field, so the stored value only changes when the getter runs. For example,
			// Target 10.0 and Actual 9.7 give about 0.3 (floating point).
			_Deviation = System.Math.Abs(Target - Actual);
			return _Deviation;
		}
	}

	private double _Maximum;
	public double Maximum {
		get => _Maximum;
		set => SetPropertyValue("Maximum", ref _Maximum, value);
	}

	private double _Minimum;
	public double Minimum {
		get => _Minimum;
		set => SetPropertyValue("Minimum", ref _Minimum, value);
	}

	private Operator _Operator;
	public Operator Operator {
		get => _Operator;
		set => SetPropertyValue("Operator", ref _Operator, value);
	}

	private Part _Part;
	public Part Part {
		get => _Part;
		set {
			SetPropertyValue("Part", ref _Part, value);

			// The guard skips the copy while XPO is loading or saving, so limits already stored on
			// an activity are not overwritten with the part's current values. A null Part leaves
			// the previous limits in place.
			if (!IsLoading && !IsSaving && Part != null) {
				Minimum = Part.Minimum;
				Maximum = Part.Maximum;
				Target = Part.TargetWeight;
			}
		}
	}

	private bool _Rejected;
	public bool Rejected {
		get => _Rejected;
		set => SetPropertyValue("Rejected", ref _Rejected, value);
	}

	private string _SalesOrder;
	public string SalesOrder {
		get => _SalesOrder;
		set => SetPropertyValue("SalesOrder", ref _SalesOrder, value);
	}

	private Scale _Scale;
	public Scale Scale {
		get => _Scale;
		set => SetPropertyValue("Scale", ref _Scale, value);
	}

	private double _Target;
	public double Target {
		get => _Target;
		set => SetPropertyValue("Target", ref _Target, value);
	}

	private System.DateTime _Time;

	/// <summary>
	/// Shown as month/day/year with a 12-hour clock and AM/PM.
	/// </summary>
	[DevExpress.ExpressApp.Model.ModelDefault("DisplayFormat", "MM/dd/yyyy hh:mm tt")]
	public System.DateTime Time {
		get => _Time;
		set => SetPropertyValue("Time", ref _Time, value);
	}
}
