// Stand-in for the Android head (002): the program's start on this machine. Starts the app against the stub server
// (TRANSIT_SERVER_URL) with its data in TRANSIT_DATA_DIR and runs the text screen on standard input.
using System;
using System.IO;
using AndroidHost;

var dataDir = Environment.GetEnvironmentVariable("TRANSIT_DATA_DIR") is { Length: > 0 } dir
    ? dir
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TransportMobileClient");
var serverUrl = Environment.GetEnvironmentVariable("TRANSIT_SERVER_URL") is { Length: > 0 } url
    ? url
    : "http://127.0.0.1:5080/";
Console.WriteLine($"Data folder: {dataDir}; server: {serverUrl}");

using var host = HostApp.Start(dataDir, serverUrl);
Console.Write(host.Show());
while (Console.ReadLine() is { } line)
{
    // A piped run echoes its commands, so the output reads like the session typed by hand.
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    var output = host.Command(line);
    if (output == null) break;
    Console.Write(output);
}
