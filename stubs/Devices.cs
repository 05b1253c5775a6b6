// Stand-in for Microsoft.Devices (Windows Phone device information).
// It is a plain stand-in: the program always runs as on a real device, not the emulator.
// Only the members the game calls are here.

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Emulator,
        Device,
    }

    public static class Environment
    {
        public static DeviceType DeviceType
        {
            get { return DeviceType.Device; }
        }
    }
}
