// Stand-in for a driver's installer: DriverInstaller <device id> <version> [reboot]
// It writes the version as DriverVersion of the device whose MatchingDeviceId is the device id (Windows' layout in the
// registry), marks a reboot pending when asked, and exits 0; 1 when no such device is installed.
using System;
using Microsoft.Win32;

public static class DriverInstaller
{
    private const string DEVICE_CLASSES_KEY = @"SYSTEM\CurrentControlSet\Control\Class";
    private const string REBOOT_PENDING_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";

    public static int Main(string[] args)
    {
        var installed = false;
        using (var classes = Registry.LocalMachine.OpenSubKey(DEVICE_CLASSES_KEY))
        {
            foreach (var className in classes?.GetSubKeyNames() ?? new string[0])
            {
                using (var deviceClass = classes.OpenSubKey(className))
                {
                    foreach (var instance in deviceClass.GetSubKeyNames())
                    {
                        using (var device = deviceClass.OpenSubKey(instance, true))
                        {
                            if (string.Equals(device.GetValue("MatchingDeviceId") as string, args[0], StringComparison.OrdinalIgnoreCase))
                            {
                                device.SetValue("DriverVersion", args[1]);
                                installed = true;
                            }
                        }
                    }
                }
            }
        }

        if (installed && args.Length > 2 && args[2] == "reboot")
        {
            Registry.LocalMachine.CreateSubKey(REBOOT_PENDING_KEY).Close();
        }
        Console.WriteLine(installed ? $"Installed {args[1]} for {args[0]}" : $"No device {args[0]}");
        return installed ? 0 : 1;
    }
}
