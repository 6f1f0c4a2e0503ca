/*
 * Holds the customer registration details together with in-memory licence data. Address fields and
 * contact details are persisted, while License, Status, MachineId and MachineName exist only in
 * memory. Validation rules block saving when another registration is found and block every delete,
 * so the table holds a single record that is never removed.
 */
namespace SmartCheck.Module.BusinessObjects;

/// <summary>
/// NavigationItem(false) keeps the class out of the navigation menu.
/// </summary>
[DevExpress.Persistent.Base.DefaultClassOptions]
[DevExpress.Persistent.Base.NavigationItem(false)]

[DevExpress.Persistent.Validation.RuleObjectExists("AnotherRegistrationExists", DevExpress.Persistent.Validation.DefaultContexts.Save, "True", InvertResult = true, CustomMessageTemplate = "Another registration already exists.")]
[DevExpress.Persistent.Validation.RuleCriteria("CannotDeleteRegistration", DevExpress.Persistent.Validation.DefaultContexts.Delete, "False", CustomMessageTemplate = "Cannot delete registration.")]

[DevExpress.Persistent.Base.ImageName("product")]
public class Registration : DevExpress.Persistent.BaseImpl.BaseObject {
	public Registration(DevExpress.Xpo.Session session) : base(session) { }

	public override void AfterConstruction() {
		base.AfterConstruction();
	}

	private string _Address;
	/// <summary>
	/// Address is limited to a 100-character column.
	/// </summary>
	[DevExpress.Xpo.Size(100)]
	public string Address {
		get => _Address;
		set => SetPropertyValue("Address", ref _Address, value);
	}

	private string _City;
	public string City {
		get => _City;
		set => SetPropertyValue("City", ref _City, value);
	}

	private string _Contact;
	public string Contact {
		get => _Contact;
		set => SetPropertyValue("Contact", ref _Contact, value);
	}

	private string _Email;

	[DevExpress.Xpo.Size(100)]
	public string Email {
		get => _Email;
		set => SetPropertyValue("Email", ref _Email, value);
	}

	private string _License;
	/// <summary>
	/// Because it is NonPersistent, License lives only on this instance and is never written to the
	/// database. The setter still raises change notification through SetPropertyValue.
	/// </summary>
	[DevExpress.Xpo.NonPersistent]
	public string License {
		get => _License;
		set => SetPropertyValue("License", ref _License, value);
	}

	[DevExpress.Xpo.NonPersistent]
	public string MachineId {
		get {
			// A new TMachineModifier is built on every read, and ToString is taken only after
			// CreateMachineModifier has run. Nothing is cached or stored.
			var mm = new Licensing.TMachineModifier();
			mm.CreateMachineModifier();
			return mm.ToString();
		}
	}

	[DevExpress.Xpo.NonPersistent]
	public string MachineName {
		// Reads the name of the computer running the process, so it reflects the viewing machine
		// rather than any stored value.
		get => System.Environment.MachineName;
	}

	private string _Name;
	public string Name {
		get => _Name;
		set => SetPropertyValue("Name", ref _Name, value);
	}

	private string _Phone;
	public string Phone {
		get => _Phone;
		set => SetPropertyValue("Phone", ref _Phone, value);
	}

	private string _StateOrProvince;
	public string StateOrProvince {
		get => _StateOrProvince;
		set => SetPropertyValue("StateOrProvince", ref _StateOrProvince, value);
	}

	private string _Status;

	/// <summary>
	/// Status is held in memory only, like License.
	/// </summary>
	[DevExpress.Xpo.NonPersistent]
	public string Status {
		get => _Status;
		set => SetPropertyValue("Status", ref _Status, value);
	}

	private string _ZipCode;
	public string ZipCode {
		get => _ZipCode;
		set => SetPropertyValue("ZipCode", ref _ZipCode, value);
	}
}
