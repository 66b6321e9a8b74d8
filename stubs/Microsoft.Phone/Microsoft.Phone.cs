// Stand-in for the Windows Phone host (the device and its OS), which is not rebuilt here.
// It holds only what MMAdView calls, with values read from this machine where it has them.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// Returns the named device property; DeviceUniqueId is a byte[], the others strings.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    return SHA1.HashData(Encoding.UTF8.GetBytes(System.Environment.MachineName));
                case "DeviceManufacturer":
                    return "Stand-in";
                case "DeviceFirmwareVersion":
                    return System.Environment.OSVersion.Version.ToString();
                case "DeviceHardwareVersion":
                    return RuntimeInformation.OSArchitecture.ToString();
                case "DeviceName":
                    return System.Environment.MachineName;
                default:
                    throw new ArgumentOutOfRangeException(nameof(propertyName));
            }
        }
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Device,
        Emulator
    }

    public static class Environment
    {
        /// <summary>
        /// This host is not a phone, so it answers Emulator.
        /// </summary>
        public static DeviceType DeviceType
        {
            get { return DeviceType.Emulator; }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        /// <summary>
        /// The address to open, escaped as a whole.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Prints the address that the phone's browser would open.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("WebBrowserTask: " + Uri.UnescapeDataString(this.URL));
        }
    }
}
