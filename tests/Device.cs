using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Allebex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The cable (a socat pseudo-terminal pair) and, unless registers is null, the stand-in device on
    /// its other end, started with those register values. Writes collects what the device applied.
    /// </summary>
    sealed class Device : IDisposable
    {
        public const string PortName = "/dev/ttyUSB9";
        public static readonly string DeviceEnd = Path.Combine(Path.GetTempPath(), "allebex-test-device");
        static readonly string Stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin/DeviceStub.exe");
        readonly Process socat, stub;
        readonly List<string> writes = new List<string>();

        public Device(params string[] registers)
        {
            socat = Process.Start("socat", $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={DeviceEnd}");
            while (!File.Exists(PortName) || !File.Exists(DeviceEnd)) Thread.Sleep(50);
            Utils.createConnection(new Utils.structComSettings(1) { sName = PortName });
            Program.MODBUS_ADDRESS = 1;
            if (registers == null) return;

            var started = new ManualResetEventSlim();
            stub = new Process { StartInfo = new ProcessStartInfo("mono", $"{Stub} {DeviceEnd} {string.Join(" ", registers)}") { UseShellExecute = false, RedirectStandardOutput = true } };
            stub.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("announced")) started.Set();
                else lock (writes) writes.Add(e.Data);
            };
            stub.Start();
            stub.BeginOutputReadLine();
            Assert.True(started.Wait(10000), "the stand-in device did not start");
            // Let the cable pass the announcement on: arriving later, it would land in the middle of a reply.
            Thread.Sleep(200);
        }

        /// <summary>The writes the device applied so far, as "h12=0 h13=5".</summary>
        public string Writes
        {
            get
            {
                Thread.Sleep(200);
                lock (writes) return string.Join(" ", writes);
            }
        }

        public void Dispose()
        {
            foreach (var process in new[] { stub, socat })
            {
                if (process == null) continue;
                process.Kill();
                process.WaitForExit();
            }
            File.Delete(PortName);
            File.Delete(DeviceEnd);
        }
    }
}
