/*
 * Runs the server stub as a child dotnet process on a loopback port picked once at construction.
 * Start returns only when the port accepts connections. Tests call Stop and Start on the same
 * instance to simulate outages and restarts. Each line the process writes to stdout lands in Log.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SIMRegister.Tests
{
    /// <summary>The API server replacement on a free loopback port, as the start runs it.</summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// Replaced on every Start, so Stop always acts on the latest process.
        /// </summary>
        Process process;
        /// <summary>
        /// Fixed for the instance's lifetime, so restarts bind the same port and Api stays valid
        /// for a phone created earlier.
        /// </summary>
        public readonly int Port;
        /// <summary>What the server printed: a line for each registration it stored.</summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Log = new System.Collections.Concurrent.ConcurrentQueue<string>();
        public string Api => "http://127.0.0.1:" + Port + "/simregister/api/";

        public Server()
        {
            // Binding port 0 lets the OS choose a free port. The listener is stopped right away so
            // the child process can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Start();
        }

        public void Start()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Phone.Built("stubs/Server", "SIMRegister.Server.dll"));
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add("http://127.0.0.1:" + Port);
            process = Process.Start(start);
            // The handler is attached before BeginOutputReadLine, so no line is missed. A null
            // Data marks the end of the stream.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            // Stderr is read and thrown away, so the child never blocks on a full redirected pipe.
            process.BeginErrorReadLine();
            // Polls up to 200 times with 50 ms waits, about ten seconds, and returns on the first
            // successful connection.
            for (int i = 0; i < 200; i++)
            {
                try { using var client = new TcpClient("127.0.0.1", Port); return; }
                catch (SocketException) { Thread.Sleep(50); }
            }
            throw new InvalidOperationException("the server did not start");
        }

        public void Stop()
        {
            // WaitForExit makes sure the process is gone before a later Start binds the same port.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }

        public void Dispose() => Stop();
    }
}
