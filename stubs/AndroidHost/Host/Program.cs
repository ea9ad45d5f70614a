// Stands in for the Android device: the program's start. Reads the device's settings, turns the device on
// (which opens the app), then shows the screen and takes the user's typed commands until quit.
using AndroidHost;

if (args.Contains("--help") || args.Contains("-h"))
{
    Console.WriteLine("usage: AndroidHost [options]   (each option can also be set by its environment variable)");
    foreach (var (option, env, help) in DeviceOptions.Table) Console.WriteLine($"  {option} {help}  [{env}]");
    Console.WriteLine();
    Console.WriteLine(Screen.Help);
    return 0;
}

DeviceOptions options;
try { options = DeviceOptions.Parse(args); }
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message + " (see --help)");
    return 2;
}

var output = Console.Out;
var device = AndroidDevice.Start(options);
output.WriteLine($"device data: {options.DataDir}   (type help for the commands)");
output.WriteLine(device.Screen());
while (true)
{
    output.Write("> ");
    output.Flush();
    var line = Console.ReadLine();
    if (line == null) line = "quit";
    output.WriteLine(await device.Run(line));
    if (device.Stopped) break;
}
return 0;
