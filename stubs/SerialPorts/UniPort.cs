// Stands in for ZENDALIA.Communications.UniPort: the port mode enum Scale stores.
namespace ZENDALIA.Communications.UniPort
{
  public enum PortMode { LocalSerial = 0 }
}
