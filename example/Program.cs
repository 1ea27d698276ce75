// The host's part: starts the app on the device stand-in (stubs/Android), which reads commands on
// standard input and prints the screen. The device's data folder (preferences, GCM registration)
// is the first argument, or elvoza-device in the user's local data folder.
using System;
using System.IO;

string dataDir = args.Length > 0 ? args[0]
	: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "elvoza-device");
Android.Device.Run(typeof(RenlaTor.ELVOZAApplication).Assembly, dataDir, Console.In, Console.Out);
