/*
 * Defines a part with a target weight and tolerance. Whenever either value is set outside loading
 * and saving, Minimum and Maximum are recomputed as TargetWeight minus and plus Tolerance. An
 * Activity copies these limits when the part is assigned to it.
 */
using DevExpress.Xpo;


namespace SmartCheck.Module.BusinessObjects;

[DevExpress.Persistent.Base.DefaultClassOptions]
[DevExpress.Persistent.Base.NavigationItem("SmartCheck")]
[DevExpress.Persistent.Base.ImageName("Gear")]
[System.ComponentModel.DefaultProperty("Number")]
public class Part : DevExpress.Persistent.BaseImpl.BaseObject {
	public Part(Session session) : base(session) { }

	public override void AfterConstruction() {
		base.AfterConstruction();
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

	private string _Number;
	public string Number {
		get => _Number;
		set => SetPropertyValue("Number", ref _Number, value);
	}

	private Scale _Scale;
	public Scale Scale {
		get => _Scale;
		set => SetPropertyValue("Scale", ref _Scale, value);
	}

	private double _TargetWeight;
	public double TargetWeight {
		get => _TargetWeight;
		set {
			SetPropertyValue("TargetWeight", ref _TargetWeight, value);

			// For example, TargetWeight 50 with Tolerance 2 gives Minimum 48 and Maximum 52.
			// Minimum and Maximum can still be set directly, but any later change to either input
			// overwrites them.
			if (!IsLoading && !IsSaving) {
				Minimum = TargetWeight - Tolerance;
				Maximum = TargetWeight + Tolerance;
			}
		}
	}

	private DevExpress.Persistent.BaseImpl.ReportDataV2 _Ticket;
	public DevExpress.Persistent.BaseImpl.ReportDataV2 Ticket {
		get => _Ticket;
		set => SetPropertyValue("Ticket", ref _Ticket, value);
	}

	private double _Tolerance;
	public double Tolerance {
		get => _Tolerance;
		set {
			SetPropertyValue("Tolerance", ref _Tolerance, value);

			// If Tolerance is set before TargetWeight, the first pass uses the old weight (0 on a
			// new part), giving -2 and 2. The limits are corrected once TargetWeight is set.
			if (!IsLoading && !IsSaving) {
				Minimum = TargetWeight - Tolerance;
				Maximum = TargetWeight + Tolerance;
			}
		}
	}
}
