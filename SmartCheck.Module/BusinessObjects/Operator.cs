/*
 * Persists an operator's ID and Name, with Name used as the object's display text.
 */
namespace SmartCheck.Module.BusinessObjects;

[DevExpress.Persistent.Base.DefaultClassOptions]
[DevExpress.Persistent.Base.NavigationItem("SmartCheck")]
[DevExpress.Persistent.Base.ImageName("Operator")]
[System.ComponentModel.DefaultProperty("Name")]
public class Operator : DevExpress.Persistent.BaseImpl.BaseObject {
	public Operator(DevExpress.Xpo.Session session) : base(session) { }

	/// <summary>
	/// Adds no initialization beyond the base class.
	/// </summary>
	public override void AfterConstruction() {
		base.AfterConstruction();
	}

	private string _ID;
	public string ID {
		get => _ID;
		set => SetPropertyValue("ID", ref _ID, value);
	}

	private string _Name;
	public string Name {
		get => _Name;
		set => SetPropertyValue("Name", ref _Name, value);
	}
}
