using System;
using System.IO;
using System.Threading.Tasks;
using Allebex;
using Allebex.Properties;
using Modbus;
using Xunit;

namespace Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void MasterRefusesExceptionBadCrcAndMissingReplies()
        {
            using (new Device(null))
            {
                // The test plays the device: each request is checked, then answered in turn with an
                // exception (code 2), a reply with a wrong CRC, and nothing.
                var replies = new[] { new byte[] { 0x01, 0x83, 0x02, 0xC0, 0xF1 }, new byte[] { 0x01, 0x03, 0x02, 0x00, 0x05, 0x00, 0x00 } };
                // The device side runs on its own task so it can answer while the test thread
                // waits inside ReadRegistersHOLD.
                Task device = Task.Run(() =>
                {
                    // The device end is opened twice, once to read and once to write, and
                    // ReadWrite sharing lets both handles stay open together.
                    using (var rx = new FileStream(Device.DeviceEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var tx = new FileStream(Device.DeviceEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    {
                        foreach (byte[] reply in replies)
                        {
                            var request = new byte[8];
                            // Read may return fewer bytes than asked, so the loop keeps reading
                            // until all eight request bytes have arrived.
                            for (int n = 0; n < 8; ) n += rx.Read(request, n, 8 - n);
                            // Each of the two answered calls must send exactly this request.
                            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, request);
                            tx.Write(reply, 0, reply.Length);
                            tx.Flush();
                        }
                    }
                });
                var port = Program.hConnection.Port;
                port.Open();
                try
                {
                    // The message must contain "2", the exception code carried by the first reply.
                    Assert.Contains("2", Assert.Throws<ModbusException>(() => Allebex.Modbus.ReadRegistersHOLD(port, 1, 0, 1)).Message);
                    Assert.Throws<ModbusException>(() => Allebex.Modbus.ReadRegistersHOLD(port, 1, 0, 1));
                    // Waiting rethrows any assertion that failed on the device task and makes sure
                    // both replies were used, so the third call gets no answer and times out.
                    device.Wait();
                    Assert.Throws<TimeoutException>(() => Allebex.Modbus.ReadRegistersHOLD(port, 1, 0, 1));
                }
                finally
                {
                    // Closing in finally frees the port even when an assertion fails.
                    port.Close();
                }
            }
        }

        [Fact]
        public void SavedConnectionIsUsedOnlyWhenCompleteAndPresent()
        {
            Settings.Default.COM_PARITY = "NONE";
            Settings.Default.COM_STOPBIT = "1";
            Settings.Default.COM_NAME = Device.PortName;
            using (new Device(null))
            {
                // Only the parity spelling differs between these two checks: "NONE" is refused and
                // "None" is accepted.
                Assert.False(Utils.checkComName());
                Settings.Default.COM_PARITY = "None";
                Assert.True(Utils.checkComName());
            }
            // Once the Device is disposed, the same complete settings are refused again.
            Assert.False(Utils.checkComName());

            // writeConnectValues saves "Unknown" for line code parity 3; no connection is made from it.
            Program.hConnection = null;
            Assert.False(Utils.createConnection(new Utils.structComSettings(1) { sName = Device.PortName, sParity = "Unknown" }));
            // Because hConnection was cleared before the call, null here shows that the refused
            // call assigned no connection.
            Assert.Null(Program.hConnection);
        }
    }
}
