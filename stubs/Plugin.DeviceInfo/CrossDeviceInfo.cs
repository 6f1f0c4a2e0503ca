// Stand-in for Plugin.DeviceInfo (CrossDeviceInfo.Current): describes the machine the app runs on.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Plugin.DeviceInfo
{
    /// <summary>
    /// Describes the host computer; Id is /etc/machine-id when present, else the machine name, read
    /// once.
    /// </summary>
    public interface IDeviceInfo
    {
        string Id { get; }
        string Version { get; }
        string Manufacturer { get; }
        string Model { get; }
    }

    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> current = new Lazy<IDeviceInfo>(() => new MachineInfo());
        public static IDeviceInfo Current => current.Value;

        sealed class MachineInfo : IDeviceInfo
        {
            public string Id { get; } = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            public string Version => Environment.OSVersion.Version.ToString();
            public string Manufacturer => RuntimeInformation.OSDescription;
            public string Model => Environment.MachineName;
        }
    }
}
