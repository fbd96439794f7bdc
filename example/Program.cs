// The start: a phone whose data is kept in --data DIR (default ./phone), running EvbeRo from its MainLauncher activity
// and taking the device's commands from standard input.
using System;
using System.IO;

var data = args.Length == 2 && args[0] == "--data" ? args[1] : "phone";
var device = new Android.Host.Device(Path.Combine(AppContext.BaseDirectory, "EvbeRo.dll"), data);
device.Launch();
return device.Run(Console.In);
