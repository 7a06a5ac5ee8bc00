#!/bin/sh
# Stand-in for a PC with the product installed: sets up this machine's registry (Mono's) with a few Intel devices,
# a processor, the data source of the Production environment (default: the stub data server below), the service
# helper and DCA's consent program of stubs/. Run again, it puts the devices back to their first driver versions
# and clears a pending reboot.
#   stubs/seed.sh [data source address, default http://127.0.0.1:8000/]
# The stub data server: python3 -m http.server --bind 127.0.0.1 8000 --directory stubs/data
set -e
export STUBS="$(cd "$(dirname "$0")" && pwd)"
export DATA_SOURCE="${1:-http://127.0.0.1:8000/}"
exec csharp <<'SCRIPT'
using Microsoft.Win32;
var stubs = Environment.GetEnvironmentVariable("STUBS");
var lm = Registry.LocalMachine;
var classes = @"SYSTEM\CurrentControlSet\Control\Class\";
lm.DeleteSubKeyTree(classes, false);
lm.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending", false);
var devices = new[] {
    new[] { @"{4d36e968-e325-11ce-bfc1-08002be10318}\0000", @"pci\ven_8086&dev_46a6", "Intel(R) Iris(R) Xe Graphics", "31.0.101.4255" },
    new[] { @"{4d36e972-e325-11ce-bfc1-08002be10318}\0001", @"pci\ven_8086&dev_51f0", "Intel(R) Wi-Fi 6 AX201 160MHz", "22.160.0.4" },
    new[] { @"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\0000", @"usb\vid_8087&pid_0026", "Intel(R) Wireless Bluetooth(R)", "22.160.0.4" },
    new[] { @"{4d36e96c-e325-11ce-bfc1-08002be10318}\0000", @"hdaudio\func_01&ven_10ec&dev_0256", "Realtek(R) Audio", "6.0.9235.1" } };
foreach (var d in devices) { using (var k = lm.CreateSubKey(classes + d[0])) { k.SetValue("MatchingDeviceId", d[1]); k.SetValue("DriverDesc", d[2]); k.SetValue("DriverVersion", d[3]); } }
lm.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0").SetValue("ProcessorNameString", "11th Gen Intel(R) Core(TM) i7-1165G7 @ 2.80GHz");
lm.CreateSubKey(@"SOFTWARE\Intel\DSA\DataSources").SetValue("Production", Environment.GetEnvironmentVariable("DATA_SOURCE"));
lm.CreateSubKey(@"SOFTWARE\Intel\DSA").SetValue("ServiceHelperPath", stubs + "/service-helper.sh");
lm.CreateSubKey(@"SOFTWARE\Intel\SUR\ICIP").SetValue("ConsentPath", stubs + "/dca-consent.sh");
Console.WriteLine("Registry seeded; data source " + Environment.GetEnvironmentVariable("DATA_SOURCE"));
SCRIPT
