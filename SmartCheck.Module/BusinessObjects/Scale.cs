/*
 * Stores the connection settings for one scale: serial parameters, a host name and port, hidden
 * listen settings, and the computer it was created on. New scales default to a local serial port
 * at 9600 baud with 8 data bits, no parity and 1 stop bit. Both operator and sales order start out
 * required. Name falls back to ComputerName when empty, so a scale always has display text.
 */
using ZENDALIA.Communications.UniPort;

using System.ComponentModel;

using ZylSerialPort.SerialPort;

namespace SmartCheck.Module.BusinessObjects;

[DevExpress.Persistent.Base.DefaultClassOptions]
[DevExpress.Persistent.Base.NavigationItem("SmartCheck")]
[DevExpress.Persistent.Base.ImageName("balance")]
[DefaultProperty("Name")]
public class Scale : DevExpress.Persistent.BaseImpl.BaseObject {
	public Scale(DevExpress.Xpo.Session session) : base(session) { }

	public override void AfterConstruction() {
		base.AfterConstruction();

		// ComputerName is captured from the creating machine at construction and keeps that value
		// when the scale is later opened elsewhere.
		ComputerName = System.Environment.MachineName;

		BaudRate = SerialBaudRate.br009600;
		DataBits = SerialDataWidth.dw8Bits;
		Parity = SerialParityBits.None;
		StopBits = 1;

		PortType = PortMode.LocalSerial;

		// Name is assigned after ComputerName so it copies the value just set.
		Name = ComputerName;

		RequireSalesOrder = true;
		RequireOperator = true;
	}

	/// <summary>
	/// Unlike the other properties, these auto-properties bypass SetPropertyValue, so setting them
	/// raises no property-change notification.
	/// </summary>
	public bool RequireOperator { get; set; }
	public bool RequireSalesOrder { get; set; }

	private string _PortName;
	/// <summary>
	/// PortName is hidden from both the detail and list views.
	/// </summary>
	[DevExpress.Persistent.Base.VisibleInDetailView(false)]
	[DevExpress.Persistent.Base.VisibleInListView(false)]
	public string PortName {
		get => _PortName;
		set => SetPropertyValue("PortName", ref _PortName, value);
	}

	private string _ComputerName;
	public string ComputerName {
		get => _ComputerName;
		set => SetPropertyValue("ComputerName", ref _ComputerName, value);
	}

	private string _HostName;
	public string HostName {
		get => _HostName;
		set => SetPropertyValue("HostName", ref _HostName, value);
	}

	private int _Port;
	public int Port {
		get => _Port;
		set => SetPropertyValue("Port", ref _Port, value);
	}

	private SerialBaudRate _BaudRate;
	public SerialBaudRate BaudRate {
		get => _BaudRate;
		set => SetPropertyValue("BaudRate", ref _BaudRate, value);
	}

	private SerialDataWidth _DataBits;
	public SerialDataWidth DataBits {
		get => _DataBits;
		set => SetPropertyValue("DataBits", ref _DataBits, value);
	}

	private string _Name;
	public string Name {
		get {
			// An empty or null stored name returns ComputerName instead. For example, _Name ""
			// with ComputerName "PC1" reads as "PC1".
			if (string.IsNullOrEmpty(_Name))
				return ComputerName;
			return _Name;
		}

		set => SetPropertyValue("Name", ref _Name, value);
	}

	private PortMode _PortType;
	public PortMode PortType {
		get => _PortType;
		set => SetPropertyValue("PortType", ref _PortType, value);
	}

	private SerialParityBits _Parity;
	public SerialParityBits Parity {
		get => _Parity;
		set => SetPropertyValue("Parity", ref _Parity, value);
	}

	private int _StopBits;
	public int StopBits {
		get => _StopBits;
		set => SetPropertyValue("StopBits", ref _StopBits, value);
	}

	private bool _Listen;
	/// <summary>
	/// Browsable(false) hides Listen and ListenPort from the generated UI.
	/// </summary>
	[System.ComponentModel.Browsable(false)]
	public bool Listen {
		get => _Listen;
		set => SetPropertyValue("Listen", ref _Listen, value);
	}

	private int _ListenPort;
	[System.ComponentModel.Browsable(false)]
	public int ListenPort {
		get => _ListenPort;
		set => SetPropertyValue("ListenPort", ref _ListenPort, value);
	}
}
