// Stands in for ZylSerialPort (Zyl Soft's serial-port library): the setting enums Scale stores, with
// the members SmartCheck.Module uses, valued as their meaning (baud, data bits).
namespace ZylSerialPort.SerialPort
{
  public enum SerialBaudRate { br009600 = 9600 }
  public enum SerialDataWidth { dw8Bits = 8 }
  public enum SerialParityBits { None = 0 }
}
