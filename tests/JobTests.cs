/*
 * Tests that drive the program's own classes against a Device built from preset register values
 * such as "h1=5". The Device exposes its port name and a log of writes as space-separated
 * "hADDRESS=value" entries. All tests share the static Program fields, Settings.Default and the
 * working folder. Each test therefore sets the fields it depends on first, e.g. MODBUS_ADDRESS or
 * DEVICE_DISABLE_FEATURES.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Allebex;
using Allebex.Properties;
using Xunit;

namespace Tests
{
    /// <summary>One test a job of the program, through its own classes, against the stand-in device.</summary>
    public class JobTests
    {
        /// <summary>
        /// Builds 48 presets of the form kind+index=first+index, e.g. Registers('h', 1000) gives
        /// "h0=1000" through "h47=1047".
        /// </summary>
        static string[] Registers(char kind, int first)
        {
            return Enumerable.Range(0, 48).Select(i => $"{kind}{i}={first + i}").ToArray();
        }

        /// <summary>
        /// Finds a combo box inside the control by its designer Name and selects a value, as a user
        /// would.
        /// </summary>
        static void Choose(Control control, string list, string value)
        {
            ((ComboBox)control.Controls[list]).SelectedItem = value;
        }

        [Fact]
        public void StartRestoresTheSavedConnectionAndChecksTheLicence()
        {
            using (new Device(new string[0]))
            {
                // The saved port, speed 19200 and address 4 are what Main has to restore.
                Utils.saveComSettings(new Utils.structComSettings(1) { sName = Device.PortName, iSpeed = 19200, iAddress = 4 });
                // Clearing these first makes the wait loop below see only the objects created by
                // this run of Main.
                Program.hConnection = null;
                Program.fWindow_Main = null;
                // Main is private, hence the reflection with NonPublic and Static. It runs on its
                // own thread because Application.Run blocks until the window closes.
                var main = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
                main.Start();
                while (Program.fWindow_Main == null || !Program.fWindow_Main.Visible) Thread.Sleep(100);
                FormMainView window = Program.fWindow_Main;
                // The assertions run on the window's own thread through Invoke. Close then ends
                // Application.Run, which lets Join return.
                window.Invoke(new Action(() =>
                {
                    Assert.Equal("4", window.tool_textbox_modbus_id.Text);
                    Assert.Equal(Device.PortName, Program.hConnection.Port.PortName);
                    Assert.Equal(19200, Program.hConnection.Port.BaudRate);
                    Assert.False(window.FLAG_ZENTARIA_USER);
                    window.Close();
                }));
                main.Join();
            }
        }

        [Fact]
        public void SettingsDialogSavesAndReconnects()
        {
            using (new Device(new string[0]))
            {
                // A main window must exist because saving writes the new address into its toolbar
                // box, as the assertion further down checks.
                Program.fWindow_Main = new FormMainView();
                var dialog = new FormComSettings();
                var control = dialog.Controls["controlComSettings1"];
                Choose(control, "comboBox_port", Device.PortName);
                Choose(control, "comboBox_speed", "38400");
                Choose(control, "comboBox_parity", "Even");
                Choose(control, "comboBox_stopbits", "1.5");
                ((NumericUpDown)dialog.Controls["numericUpDown_modbus_address"]).Value = 17;
                // The click handler is called directly. It must store the choices in
                // Settings.Default, rebuild Program.hConnection and show the address.
                dialog.button_save_Click(null, EventArgs.Empty);

                Assert.Equal(new object[] { Device.PortName, 38400u, "Even", "1.5", (byte)17 },
                    new object[] { Settings.Default.COM_NAME, Settings.Default.COM_SPEED, Settings.Default.COM_PARITY, Settings.Default.COM_STOPBIT, Settings.Default.COM_ADDRESS });
                SerialPort port = Program.hConnection.Port;
                // Parity and stop bits are saved as list text ("Even", "1.5") but must reach the
                // port as enums. ReadTimeout is expected to be 1000 ms.
                Assert.Equal(new object[] { Device.PortName, 38400, Parity.Even, StopBits.OnePointFive, 1000 },
                    new object[] { port.PortName, port.BaudRate, port.Parity, port.StopBits, port.ReadTimeout });
                Assert.Equal("17", Program.fWindow_Main.tool_textbox_modbus_id.Text);

                // A newly created dialog must show the saved values, so loading settings happens
                // when the dialog is constructed.
                Utils.structComSettings shown = ((ControlComSettings)new FormComSettings().Controls["controlComSettings1"]).getComSettings();
                Assert.Equal(new object[] { Device.PortName, 38400u, "Even", "1.5" }, new object[] { shown.sName, shown.iSpeed, shown.sParity, shown.sSbits });
            }
        }

        [Fact]
        public void AutoDetectionAppliesTheAnnouncement()
        {
            // Address 5, line code 0x52: 4800 baud, odd parity, two stop bits.
            using (new Device("h1=" + 0x5205))
            {
                // A different saved port name makes the assertions prove that detection overwrote
                // the settings.
                Utils.saveComSettings(new Utils.structComSettings(1) { sName = "/dev/ttyUSB8" });
                Program.fWindow_Main = new FormMainView();
                var dialog = new FormComSettings();
                // Reading Handle creates the dialog's window handle before the handler is run.
                IntPtr handle = dialog.Handle;
                var control = (ControlComSettings)dialog.Controls["controlComSettings1"];
                Choose(control, "comboBox_port", Device.PortName);
                // The port opens at 9600 with no parity and one stop bit, which differs from the
                // announced line. It is then placed in the private _serialPort field and passed to
                // the handler by reflection with a null event argument.
                var port = new SerialPort(Device.PortName, 9600, Parity.None, 8, StopBits.One);
                port.Open();
                // Mono never raises DataReceived, so the test raises the handler as the system would.
                dialog.GetType().GetField("_serialPort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, port);
                dialog.GetType().GetMethod("SerialPort_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { port, null });
                port.Close();

                // The announcement must reach the saved settings, the control's lists, the
                // dialog's address box, the main toolbar and the live connection.
                Assert.Equal(new object[] { Device.PortName, 4800u, "Odd", "2", (byte)5 },
                    new object[] { Settings.Default.COM_NAME, Settings.Default.COM_SPEED, Settings.Default.COM_PARITY, Settings.Default.COM_STOPBIT, Settings.Default.COM_ADDRESS });
                Utils.structComSettings shown = control.getComSettings();
                Assert.Equal(new object[] { Device.PortName, 4800u, "Odd", "2" }, new object[] { shown.sName, shown.iSpeed, shown.sParity, shown.sSbits });
                Assert.Equal(5, ((NumericUpDown)dialog.Controls["numericUpDown_modbus_address"]).Value);
                Assert.Equal("5", Program.fWindow_Main.tool_textbox_modbus_id.Text);
                Assert.Equal(new object[] { Device.PortName, 4800, Parity.Odd, StopBits.Two },
                    new object[] { Program.hConnection.Port.PortName, Program.hConnection.Port.BaudRate, Program.hConnection.Port.Parity, Program.hConnection.Port.StopBits });
            }
        }

        [Fact]
        public void ReadConfigValuesTakesHolding0To47()
        {
            var registers = Registers('h', 1000);
            // Every register holds 1000 plus its index except h1 and h23, which get two-byte
            // values so that unpacking can be checked.
            registers[1] = "h1=" + 0x0301;
            registers[23] = "h23=" + 0x0A05;
            using (new Device(registers))
            {
                var config = new Utils.structDgsConfig(1);
                ModbusOperations.readConfigValues(ref config);
                // Mapping shown: Config_ID h0, RS_AddressAndSpeed h1, Settings h4, KoeffScale h19,
                // serial h20/h21, Hold_calib_conc h22, SensorType h27.
                Assert.Equal(new ushort[] { 1000, 0x0301, 1004, 1019, 1020, 1021, 1022, 1027 },
                    new[] { config.Config_ID, config.Config_RS_AddressAndSpeed, config.Config_Settings, config.Config_KoeffScale, config.Config_Serial_Hi, config.Config_Serial_Lo, config.Hold_calib_conc, config.Config_SensorType });
                // h23 = 0x0A05 splits into high byte 10 for Hold_PID_interval and low byte 5 for
                // Hold_PID_time_mes.
                Assert.Equal(new ushort[] { 5, 10 }, new[] { config.Hold_PID_time_mes, config.Hold_PID_interval });
                // The gas name comes from h32-h39 and the About text from h40-h47, eight words
                // each.
                Assert.Equal(Enumerable.Range(1032, 8).Select(i => (ushort)i), config.Config_GasName);
                Assert.Equal(Enumerable.Range(1040, 8).Select(i => (ushort)i), config.Config_About);
            }
        }

        [Fact]
        public void ReadInputValuesTakesInput0To47()
        {
            using (new Device(Registers('i', 2000)))
            {
                var config = new Utils.structDgsConfig(1);
                var sensor = new Utils.structSensorUsage(1);
                var mipex = new Utils.structMipexUsage(1);
                ModbusOperations.readInputValues(ref config, ref sensor, ref mipex);
                // Input mapping: DeviceID i0, serial i1/i2, U_out_V i21, DAC_Status i25,
                // Iout_20mA_ADC i31. The sensor values follow, with Value at i32, ADC_Hi at i43
                // and Work_Conc2 at i47.
                Assert.Equal(new ushort[] { 2000, 2001, 2002, 2021, 2025, 2031 },
                    new[] { config.Input_DeviceID, config.Input_Serial_Hi, config.Input_Serial_Lo, config.Input_U_out_V, config.Input_DAC_Status, config.Input_Iout_20mA_ADC });
                Assert.Equal(new ushort[] { 2032, 2043, 2047 }, new[] { sensor.Value, sensor.ADC_Hi, sensor.Work_Conc2 });
            }
        }

        [Fact]
        public void OtherReadsTakeDateAndHardwareInfo()
        {
            using (new Device("h216=2024", "h217=1231", "i366=11", "i367=12", "i256=13"))
            {
                var config = new Utils.structDgsConfig(1);
                ModbusOperations.readConfigDate(ref config);
                Assert.Equal(new ushort[] { 2024, 1231 }, new[] { config.Zavod_Data_0, config.Zavod_Data_1 });
                var info = new ushort[3];
                Program.DEVICE_DISABLE_FEATURES = 0;
                // Hardware info fills the array from i366, i367 and then i256, in that order.
                ModbusOperations.readHWInfo(ref info);
                Assert.Equal(new ushort[] { 11, 12, 13 }, info);
                // A successful read leaves the feature bits at 0. Compare the silent-address test,
                // where a failed read sets DISABLE_Tables.
                Assert.Equal(0, Program.DEVICE_DISABLE_FEATURES);
                var mipex = new Utils.structMipexUsage(1);
                // Only checks that this read completes without throwing.
                ModbusOperations.readMipexValues(ref mipex);
            }
        }

        [Fact]
        public void ConfigWritesReachTheDevice()
        {
            using (var device = new Device(new string[0]))
            {
                var config = new Utils.structDgsConfig(1)
                {
                    Config_Settings = 40, Config_ValueLow = 50, Config_ValueHigh = 60, Config_Limit1 = 70, Config_Limit2 = 80, Config_Histerezis = 90,
                    Config_TimeLimit = 100, Config_TimeReset = 110, Config_Calib_Mode = 120, Config_Calib_Conc = 130, Config_Calib_MagnetConc = 140,
                    Config_Iout_Init = 150, Config_Iout_Service = 160, Config_Iout_Measure = 170, Config_DeadZone = 180, Config_KoeffScale = 190,
                    Config_KoeffScale_Sensor = 240, Config_ADC_Lo = 250, Config_ADC_Hi = 260, Config_SensorType = 270
                };
                ModbusOperations.writeHoldValues(config);
                // Each register is preset to ten times its address, so the log must read h4=40
                // through h19=190 in order.
                Assert.Equal(string.Join(" ", Enumerable.Range(4, 16).Select(i => $"h{i}={i * 10}")), device.Writes);

                var grid = new DataGridView { AllowUserToAddRows = false, ColumnCount = 3 };
                grid.Rows.Add(16);
                // Column 2 marks a row for writing. Rows 1 and 15 are checked, row 2 is false and
                // the others are empty, so only h5 and h19 are written.
                grid.Rows[1].Cells[2].Value = true;
                grid.Rows[2].Cells[2].Value = false;
                grid.Rows[15].Cells[2].Value = true;
                ModbusOperations.writeSelectedRegisters(config, grid);
                ModbusOperations.writeHoldValuesADC(config);
                ModbusOperations.writeHoldTypeSensor(config);
                // The first h19=190 comes from writeHoldValues. writeHoldValuesADC then writes
                // h24-h26, and writeHoldTypeSensor writes h27.
                Assert.EndsWith("h19=190 h5=50 h19=190 h24=240 h25=250 h26=260 h27=270", device.Writes);
            }
        }

        [Fact]
        public void WriteConnectValuesWritesAndSavesTheNewLine()
        {
            using (var device = new Device(new string[0]))
            {
                var config = new Utils.structDgsConfig(1) { Config_RS_AddressAndSpeed = 0x5207, Config_HART_Address = 3 };
                ModbusOperations.writeConnectValues(config);
                Assert.Equal("h1=" + 0x5207 + " h2=3", device.Writes);
                // The low byte of h1 becomes the new address (0x5207 gives 7), and the line chosen
                // by the high byte is saved with it.
                Assert.Equal(new object[] { (byte)7, (byte)7, 4800u, "Odd", "2" },
                    new object[] { Program.MODBUS_ADDRESS, Settings.Default.COM_ADDRESS, Settings.Default.COM_SPEED, Settings.Default.COM_PARITY, Settings.Default.COM_STOPBIT });
                // The device now answers at its new address.
                var read = new Utils.structDgsConfig(1);
                ModbusOperations.readConfigValues(ref read);
                Assert.Equal(0x5207, read.Config_RS_AddressAndSpeed);

                // A broadcast write gets no reply; the new line is saved all the same.
                Program.MODBUS_ADDRESS = ModbusOperations.BROADCAST_ADDRESS;
                config.Config_RS_AddressAndSpeed = 0x0308;
                ModbusOperations.writeConnectValues(config);
                Assert.EndsWith("h1=" + 0x0308 + " h2=3", device.Writes);
                Assert.Equal(new object[] { (byte)8, (byte)8, 9600u, "None", "1" },
                    new object[] { Program.MODBUS_ADDRESS, Settings.Default.COM_ADDRESS, Settings.Default.COM_SPEED, Settings.Default.COM_PARITY, Settings.Default.COM_STOPBIT });
            }
        }

        [Fact]
        public void SerialNumberAndDateAreWrittenUnlockedThenLocked()
        {
            using (var device = new Device(new string[0]))
            {
                var config = new Utils.structDgsConfig(1) { Config_Serial_Hi = 12, Config_Serial_Lo = 34, Zavod_Data_0 = 56, Zavod_Data_1 = 78 };
                ModbusOperations.writeSerialValues(config);
                ModbusOperations.writeHoldValuesDate(config);
                // Both writes are bracketed by h12=45216 before and h12=0 after. The serial goes
                // to h20/h21 and the date to h216/h217.
                Assert.Equal("h12=45216 h20=12 h21=34 h12=0 h12=45216 h216=56 h217=78 h12=0", device.Writes);

                var read = new Utils.structDgsConfig(1);
                ModbusOperations.readConfigValues(ref read);
                ModbusOperations.readConfigDate(ref read);
                Assert.Equal(new ushort[] { 12, 34, 56, 78 }, new[] { read.Config_Serial_Hi, read.Config_Serial_Lo, read.Zavod_Data_0, read.Zavod_Data_1 });
            }
        }

        [Fact]
        public void CalibrationWritesConcentrationThenCodes()
        {
            using (var device = new Device("h13=9"))
            {
                ModbusOperations.executeCalibrateZero();
                ModbusOperations.executeCalibrate(new Utils.structDgsConfig(1) { Config_Calib_Conc = 500 });
                // The preset h13=9 shows that zero calibration first overwrites h13 with 0. Full
                // calibration writes the concentration 500 to h13 before the code, and each code
                // is followed by h12=0.
                Assert.Equal("h13=0 h12=29332 h12=0 h13=500 h12=29332 h12=0", device.Writes);
            }
        }

        [Fact]
        public void CodeWritesReachTheDevice()
        {
            using (var device = new Device(new string[0]))
            {
                ModbusOperations.writeCodeToDevice(12, 0xFACD);
                ModbusOperations.writeCodeToDeviceWithDelays(300, 0x0770, 50);
                ModbusOperations.writeCodeToDeviceOldAddres(12, 0, 1);
                // 0xFACD is logged as 64205 and 0x0770 as 1904. The third call adds only h12=0.
                Assert.Equal("h12=64205 h300=1904 h12=0", device.Writes);
            }
        }

        [Fact]
        public void MeasuringRangeIsWrittenOnlyForTheServiceUser()
        {
            using (var device = new Device(new string[0]))
            {
                Program.fWindow_Main = new FormMainView();
                Program.hDgsConfig.Config_State = 0;
                var config = new Utils.structDgsConfig(1) { Config_ValueLow = 5, Config_ValueHigh = 100 };
                ModbusOperations.WriteValueLowAndHigh(config);
                // With the flag false, nothing at all is written.
                Assert.Equal("", device.Writes);

                Program.fWindow_Main.FLAG_ZENTARIA_USER = true;
                ModbusOperations.WriteValueLowAndHigh(config);
                // With the flag set, the range values h5 and h6 are written inside a sequence of
                // h3 and h12 writes that ends with h3 back at 128.
                Assert.Equal("h3=128 h12=64205 h5=5 h6=100 h12=29332 h12=0 h3=0 h3=128", device.Writes);
            }
        }

        [Fact]
        public void BroadcastWritesWithoutReplyAndSilentAddressThrows()
        {
            using (var device = new Device(new string[0]))
            {
                Program.MODBUS_ADDRESS = ModbusOperations.BROADCAST_ADDRESS;
                ModbusOperations.writeHoldTypeSensor(new Utils.structDgsConfig(1) { Config_SensorType = 4 });
                // The broadcast write is logged without any reply being awaited.
                Assert.Equal("h27=4", device.Writes);

                Program.MODBUS_ADDRESS = 9;
                var config = new Utils.structDgsConfig(1);
                // Address 9 matches no device, so the port times out, and both the read and the
                // write surface TimeoutException rather than ModbusException.
                Assert.Throws<TimeoutException>(() => ModbusOperations.readConfigValues(ref config));
                Assert.Throws<TimeoutException>(() => ModbusOperations.writeHoldTypeSensor(config));
                var info = new ushort[3];
                Program.DEVICE_DISABLE_FEATURES = 0;
                ModbusOperations.readHWInfo(ref info);
                // readHWInfo does not throw for the same silence. It sets the DISABLE_Tables bit
                // instead.
                Assert.Equal(1, BitOperations.getBit(Program.DEVICE_DISABLE_FEATURES, (int)Utils.eDisablesFields.DISABLE_Tables));
            }
        }

        [Fact]
        public void PassportRoundTripsThroughXml()
        {
            // Config_RangeMeasure 100000 exceeds 16 bits, so the round trip checks that the wider
            // field survives the XML file.
            Program.hDgsConfig = new Utils.structDgsConfig(1) { Config_ID = 7, Config_Serial_Hi = 1, Config_Serial_Lo = 2, Config_RangeMeasure = 100000 };
            Program.hDgsConfig.Config_GasName[0] = 0x0C4F;
            string file = Path.GetTempFileName();
            Utils.SavePassport(Utils.GetPassport(), file);
            Utils.structDgsConfig loaded = Utils.LoadPassport(file).DgsConfig;
            File.Delete(file);
            Assert.Equal(new object[] { (ushort)7, (ushort)1, (ushort)2, 100000 }, new object[] { loaded.Config_ID, loaded.Config_Serial_Hi, loaded.Config_Serial_Lo, loaded.Config_RangeMeasure });
            Assert.Equal(Program.hDgsConfig.Config_GasName, loaded.Config_GasName);
            // The loaded linear correction table has 32 entries.
            Assert.Equal(32, loaded.CorrectTable_Linear.Length);
        }

        [Fact]
        public void GasNameMapsSubscriptsAndSwapsBytesForOptosense()
        {
            // "O" then the subscript code 0x0C, low byte first as the device sends it.
            var name = new ushort[] { 0x0C4F, 0x3243 };
            Program.DEVICE_DISABLE_FEATURES = 0;
            // Each word gives its low byte and then its high byte, so 0x3243 gives "C2". Only the
            // subscript variant turns code 0x0C into ₂, and the plain variant keeps it as \f.
            Assert.Equal("O₂C2", Utils.shortArrToAscii_Subscript(name));
            Assert.Equal("O\fC2", Utils.shortArrToAscii(name));

            var swapped = new ushort[] { 0x4F0C, 0x4332 };
            // With the isOptosense bit set, the words are byte-swapped before decoding, which
            // gives the same text without changing the caller's array.
            Program.DEVICE_DISABLE_FEATURES = 1 << (int)Utils.eDisablesFields.isOptosense;
            Assert.Equal("O₂C2", Utils.shortArrToAscii_Subscript(swapped));
            Assert.Equal(new ushort[] { 0x4F0C, 0x4332 }, swapped);
            // Reset so that later tests start with no feature bits.
            Program.DEVICE_DISABLE_FEATURES = 0;
        }

        [Fact]
        public void LicenceIsRefusedWithoutAValidKey()
        {
            File.Delete("lic.key");
            Assert.False(Utils.checkKeyFile());
            File.WriteAllText("lic.key", new string('0', 32) + "0");
            Settings.Default.ADMIN_COUNTER = 5;
            // checkKeyFile refuses both the missing file and this content. The refusal leaves
            // ADMIN_COUNTER at 5, and AddServiceCounter then raises it by one.
            Assert.False(Utils.checkKeyFile());
            File.Delete("lic.key");
            Assert.Equal(5u, Settings.Default.ADMIN_COUNTER);
            Utils.AddServiceCounter();
            Assert.Equal(6u, Settings.Default.ADMIN_COUNTER);
        }
    }
}
