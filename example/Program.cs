// The start: the host's part. Points the app at the API server named by SIMREGISTER_SERVER, then runs the
// stand-in device with the activity marked MainLauncher, reading the device's commands from standard input.
using System;
using SIMRegister;

SharedData.server_link = Environment.GetEnvironmentVariable("SIMREGISTER_SERVER") ?? "http://127.0.0.1:6789/simregister/api/";
StandIn.Device.Run(typeof(MainActivity).Assembly, Console.In, Console.Out);
