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

        public Phone(string storage = null, string server = "http://127.0.0.1:1/simregister/api/")
        {
            Storage = storage ?? Directory.CreateTempSubdirectory("simreg-phone-").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Storage };
            start.ArgumentList.Add(Built("example", "SIMRegister.Example.dll"));
            start.Environment["SIMREGISTER_STORAGE"] = Storage;
            start.Environment["SIMREGISTER_SERVER"] = server;
            process = Process.Start(start);
            Screen = Read();
        }

        /// <summary>The path of a project's build output, beside this test's own (same configuration).</summary>
        public static string Built(string project, string file)
        {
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
            if (line == null) throw new InvalidOperationException("the app stopped:\n" + string.Join("\n", lines));
            return string.Join("\n", lines);
        }

        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                process.StandardInput.WriteLine(command);
                Screen = Read();
            }
            return Screen;
        }

        /// <summary>Creates the PIN on a first launch or enters it later.</summary>
        public Phone Unlock(string pin = "1234")
        {
            Do("type editTextPin " + pin);
            if (!Screen.Split('\n').First(l => l.Contains("editTextPinConfirm")).EndsWith("(gone)")) Do("type editTextPinConfirm " + pin);
            Do("tap btnEnter");
            return this;
        }

        public void Dispose()
        {
            try { process.StandardInput.WriteLine("quit"); process.WaitForExit(10000); } catch (IOException) { }
            if (!process.HasExited) process.Kill();
        }
    }
}
