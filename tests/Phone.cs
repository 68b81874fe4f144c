/*
 * Runs the example app as a dotnet child process, pointed by environment variables at a storage
 * folder and a server URL, and talks to it over its standard streams. Each command goes in as one
 * line, and the app answers with a screen dump ending in a line "--", which Read collects into
 * Screen. The helpers chain the usual flows from PIN to sign-in to the three shots and return the
 * Phone so calls can follow one another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SIMRegister.Tests
{
    /// <summary>The app as the README starts it, on a stand-in device of its own, driven by the device's commands.</summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        public readonly string Storage;
        public string Screen { get; private set; }

        /// <summary>
        /// Without a storage folder a fresh temporary one is made; passing an earlier Phone's
        /// Storage relaunches the app on the same files.
        /// </summary>
        public Phone(string storage = null, string server = "http://127.0.0.1:1/simregister/api/")
        {
            Storage = storage ?? Directory.CreateTempSubdirectory("simreg-phone-").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Storage };
            start.ArgumentList.Add(Built("example", "SIMRegister.Example.dll"));
            start.Environment["SIMREGISTER_STORAGE"] = Storage;
            start.Environment["SIMREGISTER_SERVER"] = server;
            process = Process.Start(start);
            // The first screen is read at once, so Screen is current before any command.
            Screen = Read();
        }

        /// <summary>The path of a project's build output, beside this test's own (same configuration).</summary>
        public static string Built(string project, string file)
        {
            // With the final separator trimmed, the folder is its own node: for
            // .../tests/bin/Debug/net10.0/ the parent's name gives "Debug", and the walk up to
            // SIMRegister.sln then yields .../example/bin/Debug/net10.0/SIMRegister.Example.dll.
            var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var config = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "SIMRegister.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, project, "bin", config, "net10.0", file);
        }

        string Read()
        {
            var lines = new List<string>();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != "--") lines.Add(line);
            // End of output means the app exited; the exception carries what it printed last.
            if (line == null) throw new InvalidOperationException("the app stopped:\n" + string.Join("\n", lines));
            return string.Join("\n", lines);
        }

        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                // Each command must be answered by exactly one dump, or later reads fall out of
                // step with the commands.
                process.StandardInput.WriteLine(command);
                Screen = Read();
            }
            return Screen;
        }

        /// <summary>Creates the PIN on a first launch or enters it later.</summary>
        public Phone Unlock(string pin = "1234")
        {
            Do("type editTextPin " + pin);
            // On a first launch the confirmation field is shown and gets the PIN too; later it is
            // gone. First throws if no line names the field.
            if (!Screen.Split('\n').First(l => l.Contains("editTextPinConfirm")).EndsWith("(gone)")) Do("type editTextPinConfirm " + pin);
            Do("tap btnEnter");
            return this;
        }

        /// <summary>A first launch, storage allowed, signed in at the operator's button.</summary>
        public static Phone SignedIn(Server server, string button = "btn_etl", string user = "etl_dealer", string password = "etl123")
        {
            var phone = new Phone(null, server.Api).Unlock();
            // "allow" answers the storage permission prompt that is still open after the PIN on a
            // first launch.
            phone.Do("allow", "tap " + button, "type editUsername " + user, "type editPass " + password, "tap buttonLogin");
            return phone;
        }

        /// <summary>The three shots, SIM type new, the lens showing the number; ends on InputSimData.</summary>
        public Phone ThreeShots(string number = "020 22345678", int idType = 1)
        {
            Do("tap btnRegSIM");
            // The camera permission is granted only when asked, so ThreeShots can run again in the
            // same session.
            if (Screen.Contains("permission:")) Do("allow");
            Do("tap radioNewSimColor", "lens " + Picture.Write(Storage, "sim.png", number), "tap button_take_picture",
               "lens " + Picture.Write(Storage, "face.png", "FACE"), "tap button_take_picture", "pick idType_spinner " + idType, "tap button_take_picture");
            return this;
        }

        /// <summary>Types the subscriber's names and the number on InputSimData.</summary>
        public Phone Fill(string last, string first, string number)
        {
            Do("type editSurName " + last, "type editFirstName " + first, "type editPhonenumber " + number);
            return this;
        }

        public string PhotoFolder(string telco = "etl", string user = "etl_dealer") => Path.Combine(Storage, "files", "SIMRegister", telco, user);

        public void Dispose()
        {
            // Writing fails with IOException once the app has gone; a process still running after
            // ten seconds is killed.
            try { process.StandardInput.WriteLine("quit"); process.WaitForExit(10000); } catch (IOException) { }
            if (!process.HasExited) process.Kill();
        }
    }
}
