using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixdavo.Tests.Support
{
    /// <summary>Finds the solution's build outputs beside this test assembly's configuration.</summary>
    public static class Build
    {
        public static readonly string Root = FindRoot();
        public static readonly string Configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Ixdavo.sln"))) dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("Ixdavo.sln not found");
        }

        public static string Output(string project, string assembly) =>
            Path.Combine(Root, project, "bin", Configuration, "net10.0", assembly);

        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixdavo-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>The server replacement on a free loopback port, with its seed state fresh.</summary>
    public sealed class ServerProcess : IDisposable
    {
        private readonly Process _process;
        public string Address { get; }

        /// <summary>What the server printed: one line a request ("GET /api/...?...").</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>Whether the server logged the request; its log line may come a little after the answer, so this waits up to 5 s.</summary>
        public bool Received(string pathAndQuery)
        {
            return SpinWait.SpinUntil(() => { lock (Requests) return Requests.Exists(line => line.Contains(pathAndQuery)); }, TimeSpan.FromSeconds(5));
        }
        /// <summary>The server's --data folder (uploaded receipts).</summary>
        public string DataDir { get; } = Build.TempDir();

        public ServerProcess()
        {
            Address = $"http://127.0.0.1:{PhoneProcess.FreePort()}/";
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Build.Output("stubs/Server", "Ixdavo.Server.dll"));
            info.ArgumentList.Add("--urls");
            info.ArgumentList.Add(Address.TrimEnd('/'));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(DataDir);
            _process = Process.Start(info);
            var ready = new ManualResetEventSlim();
            _process.OutputDataReceived += (s, e) =>
            {
                if (e.Data?.Contains("Now listening") == true) ready.Set();
                if (e.Data != null) lock (Requests) Requests.Add(e.Data);
            };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("server did not start");
        }

        public void Dispose()
        {
            try { _process.Kill(true); } catch { }
            _process.Dispose();
        }
    }

    /// <summary>Runs the phone as the README starts it: a script on stdin, the screens on stdout.</summary>
    public static class PhoneProcess
    {
        public static string Run(ServerProcess server, string dataDir, params string[] commands)
        {
            using var process = Start(server, dataDir);
            var error = process.StandardError.ReadToEndAsync();
            foreach (var command in commands.Concat(new[] { "quit" }))
                process.StandardInput.WriteLine(command);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(180000)) { process.Kill(true); throw new TimeoutException("phone did not quit:\n" + output.Result); }
            return output.Result;
        }

        /// <summary>Starts the phone with its streams redirected; the caller writes the commands.</summary>
        public static Process Start(ServerProcess server, string dataDir)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Build.Output("stubs/Phone", "Ixdavo.Phone.dll"));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(dataDir ?? Build.TempDir());
            // With no server the app is pointed at a loopback port where nothing listens: the server is away.
            info.Environment["IXDAVO_API"] = server?.Address ?? $"http://127.0.0.1:{FreePort()}/";
            return Process.Start(info);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The part of a transcript after the command given, up to the next command.</summary>
        public static string After(string transcript, string command, int occurrence = 1)
        {
            var marker = "> " + command + "\n";
            var at = -1;
            for (var i = 0; i < occurrence; i++)
            {
                at = transcript.IndexOf(marker, at + 1, StringComparison.Ordinal);
                if (at < 0) throw new ArgumentException($"command '{command}' not in transcript:\n{transcript}");
            }
            var start = at + marker.Length;
            var next = transcript.IndexOf("\n> ", start, StringComparison.Ordinal);
            return next < 0 ? transcript.Substring(start) : transcript.Substring(start, next - start + 1);
        }
    }
}
