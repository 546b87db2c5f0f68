/*
 * Reads and writes the holding and input registers of a Modbus slave through Program.hConnection,
 * and copies register blocks between the device and the Utils configuration structs by fixed
 * register position. Every method closes the connection's port in a finally block, so no port
 * stays open between calls. Most requests go to Program.MODBUS_ADDRESS. Protected writes are
 * bracketed by codes written to register 12 through writeCodeToDevice, which opens and closes the
 * port itself, and the multi-step methods call it between their own requests. The static
 * aReadedRegs array is the buffer for each request and is replaced by each call. When
 * Program.MODBUS_ADDRESS equals BROADCAST_ADDRESS most request failures are swallowed; for any
 * other address they reach the caller.
 */
using Modbus;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Allebex
{
    public static class ModbusOperations
    {
        /// <summary>
        /// Buffer shared by every method here. Read methods receive the register block in it and
        /// copy values out by index, and write methods fill a fresh array in it before sending.
        /// Each call replaces it, so its contents after a call belong to that call only.
        /// </summary>
        static ushort[] aReadedRegs;
        /// <summary>
        /// Modbus slave address 0 is the broadcast address, and no slave replies to a broadcast.
        /// The catch blocks below compare Program.MODBUS_ADDRESS with this value and swallow a
        /// failure only when they match.
        /// </summary>
        public const byte BROADCAST_ADDRESS = 0;

        /// <summary>
        /// Reads holding registers 0 to 47 in one request and copies them into sCurrentValues by
        /// position, so register n comes from aReadedRegs[n]. Each register lands unchanged in one
        /// field, except register 23, which is split into two bytes.
        /// </summary>
        public static void readConfigValues(ref Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();

                try
                {
                    // Requesting 48 registers from address 0 makes indexes 0 to 47 below valid
                    // when the read succeeds.
                    aReadedRegs = Modbus.ReadRegistersHOLD(Program.hConnection.Port, Program.MODBUS_ADDRESS, 0, 48);
                }
                catch (Exception)
                {
                    // For broadcast the exception is dropped and aReadedRegs keeps the array the
                    // previous call stored. The copies below then take their values from that
                    // array.
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                sCurrentValues.Config_ID = aReadedRegs[0];
                sCurrentValues.Config_RS_AddressAndSpeed = aReadedRegs[1];
                sCurrentValues.Config_HART_Address = aReadedRegs[2];
                sCurrentValues.Config_State = aReadedRegs[3];
                sCurrentValues.Config_Settings = aReadedRegs[4];
                sCurrentValues.Config_ValueLow = aReadedRegs[5];
                sCurrentValues.Config_ValueHigh = aReadedRegs[6];
                sCurrentValues.Config_Limit1 = aReadedRegs[7];
                sCurrentValues.Config_Limit2 = aReadedRegs[8];
                sCurrentValues.Config_Histerezis = aReadedRegs[9];
                sCurrentValues.Config_TimeLimit = aReadedRegs[10];
                sCurrentValues.Config_TimeReset = aReadedRegs[11];
                sCurrentValues.Config_Calib_Mode = aReadedRegs[12];
                sCurrentValues.Config_Calib_Conc = aReadedRegs[13];
                sCurrentValues.Config_Calib_MagnetConc = aReadedRegs[14];
                sCurrentValues.Config_Iout_Init = aReadedRegs[15];
                sCurrentValues.Config_Iout_Service = aReadedRegs[16];
                sCurrentValues.Config_Iout_Measure = aReadedRegs[17];
                sCurrentValues.Config_DeadZone = aReadedRegs[18];
                sCurrentValues.Config_KoeffScale = aReadedRegs[19];
                sCurrentValues.Config_Serial_Hi = aReadedRegs[20];
                sCurrentValues.Config_Serial_Lo = aReadedRegs[21];

                sCurrentValues.Hold_calib_conc = aReadedRegs[22];
                // Register 23 packs two values. The low byte goes to Hold_PID_time_mes, and the
                // high byte, shifted down by 8, goes to Hold_PID_interval; for 0x0A05 that gives 5
                // and 10.
                sCurrentValues.Hold_PID_time_mes = (ushort)((aReadedRegs[23] & 0x00FF));
                sCurrentValues.Hold_PID_interval = (ushort)((aReadedRegs[23] & 0xFF00) >> 8);

                sCurrentValues.Config_KoeffScale_Sensor = aReadedRegs[24];
                sCurrentValues.Config_ADC_Lo = aReadedRegs[25];
                sCurrentValues.Config_ADC_Hi = aReadedRegs[26];
                sCurrentValues.Config_SensorType = aReadedRegs[27];

                sCurrentValues.Config_Ky_Rn = aReadedRegs[28];
                sCurrentValues.Config_Bias = aReadedRegs[29];
                sCurrentValues.Config_Source_IntZ = aReadedRegs[30];
                sCurrentValues.Config_Mode_FET = aReadedRegs[31];
                // Registers 32 to 39 fill the eight Config_GasName elements and registers 40 to 47
                // fill the eight Config_About elements, in order. Both arrays must already exist
                // with at least 8 elements.
                sCurrentValues.Config_GasName[0] = aReadedRegs[32];
                sCurrentValues.Config_GasName[1] = aReadedRegs[33];
                sCurrentValues.Config_GasName[2] = aReadedRegs[34];
                sCurrentValues.Config_GasName[3] = aReadedRegs[35];
                sCurrentValues.Config_GasName[4] = aReadedRegs[36];
                sCurrentValues.Config_GasName[5] = aReadedRegs[37];
                sCurrentValues.Config_GasName[6] = aReadedRegs[38];
                sCurrentValues.Config_GasName[7] = aReadedRegs[39];
                sCurrentValues.Config_About[0] = aReadedRegs[40];
                sCurrentValues.Config_About[1] = aReadedRegs[41];
                sCurrentValues.Config_About[2] = aReadedRegs[42];
                sCurrentValues.Config_About[3] = aReadedRegs[43]; 
                sCurrentValues.Config_About[4] = aReadedRegs[44];
                sCurrentValues.Config_About[5] = aReadedRegs[45];
                sCurrentValues.Config_About[6] = aReadedRegs[46];
                sCurrentValues.Config_About[7] = aReadedRegs[47];

                Program.hConnection.ClosePort();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The finally closes the port whether the read or one of the copies throws.
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Reads input registers 0 to 47 in one request. Registers 0 to 21 and 25 to 31 go to
        /// sCurrentValues and registers 32 to 47 go to sCurrentSensor. Registers 22, 23 and 24 are
        /// read but not copied.
        /// </summary>
        public static void readInputValues(ref Utils.structDgsConfig sCurrentValues, ref Utils.structSensorUsage sCurrentSensor, ref Utils.structMipexUsage sCurrentMipex)
        {
            try
            {
                Program.hConnection.OpenPort();

                try
                {
                    aReadedRegs = Modbus.ReadRegistersINPUT(Program.hConnection.Port, Program.MODBUS_ADDRESS, 0, 48);
                }
                catch (Exception)
                {
                    // As in readConfigValues, a swallowed broadcast failure leaves the previous
                    // contents of aReadedRegs as the source of the copies below.
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                // The port is closed before the copies, so only the in-memory array is used from
                // here on; the finally closes it again on every path.
                Program.hConnection.ClosePort();

                sCurrentValues.Input_DeviceID = aReadedRegs[0];
                sCurrentValues.Input_Serial_Hi = aReadedRegs[1];
                sCurrentValues.Input_Serial_Lo = aReadedRegs[2];
                sCurrentValues.Input_Version_Software = aReadedRegs[3];
                sCurrentValues.Input_Version_Build = aReadedRegs[4];

                sCurrentValues.Input_I_out = aReadedRegs[5]; //Измеренное значение выходного тока.

                // The status word spans two registers: register 6 goes into Input_State_Lo and
                // register 7 into Input_State_Hi, both as raw values.
                sCurrentValues.Input_State_Lo = aReadedRegs[6];// Регистр сообщения о статусе сенсора.
                sCurrentValues.Input_State_Hi = aReadedRegs[7];
                sCurrentValues.Input_Temp = aReadedRegs[8]; //Температура сенсора.
                sCurrentValues.Input_Sensor_Temp = aReadedRegs[9]; //Температура термодатчика сенсора.
                sCurrentValues.Input_Sensor_Type = aReadedRegs[10];
                sCurrentValues.Input_Sensor_Conc = aReadedRegs[11];
                sCurrentValues.Input_Sensor_State = aReadedRegs[12];
                sCurrentValues.Input_Sensor_Version_Software = aReadedRegs[13];
                sCurrentValues.Input_Sensor_Version_Build = aReadedRegs[14];
                sCurrentValues.Input_Sensor_LevelConnect = aReadedRegs[15];//Уровень сигнала и связи с внешним модулем.
                sCurrentValues.Input_U_24V = aReadedRegs[16]; //Напряжение на линии питания 24 В входной регистр Modbus.
                sCurrentValues.Input_U_3V = aReadedRegs[17]; //Напряжение на линии питания 3 В входной регистр Modbus.
                sCurrentValues.Input_U_5V = aReadedRegs[18]; //Напряжение на линии питания 5 В входной регистр Modbus.
                sCurrentValues.Input_U_heat = aReadedRegs[19]; //Напряжение нагревательного элемента входной регистр Modbus.
                sCurrentValues.Input_I_out_A = aReadedRegs[20]; //Ток на линии широкого диапазона входной регистр Modbus.
                sCurrentValues.Input_U_out_V = aReadedRegs[21]; //Напряжение на линии 0-10 В входной регистр Modbus.
                sCurrentValues.Input_DAC_Status = aReadedRegs[25]; //Регистр, отражающий состояние регистра установки выхода ЦАП.
                sCurrentValues.Input_Iout_4mA_Value = aReadedRegs[26];//Uвых = 4 мА соответствует концентрации.
                sCurrentValues.Input_Iout_4mA_DAC = aReadedRegs[27];//Uвых = 4 мА соответствует коду ЦАП.
                sCurrentValues.Input_Iout_4mA_ADC = aReadedRegs[28];//Uвых = 4 мА соответствует коду АЦП.
                sCurrentValues.Input_Iout_20mA_Value = aReadedRegs[29];//Uвых = 20 мА соответствует концентрации.
                sCurrentValues.Input_Iout_20mA_DAC = aReadedRegs[30];//Uвых = 20 мА соответствует коду ЦАП.
                sCurrentValues.Input_Iout_20mA_ADC = aReadedRegs[31];//Uвых = 20 мА соответствует коду АЦП.

                // From register 32 on, values go to sCurrentSensor field by field. Index 32
                // becomes Value and index 47 becomes Work_Conc2.
                sCurrentSensor.Value = aReadedRegs[32];
                sCurrentSensor.State = aReadedRegs[33];
                sCurrentSensor.Temp = aReadedRegs[34];
                sCurrentSensor.U_3V = aReadedRegs[35];
                sCurrentSensor.U_5V = aReadedRegs[36];
                sCurrentSensor.U_Sens = aReadedRegs[37];
                sCurrentSensor.U_Bridge1 = aReadedRegs[38];
                sCurrentSensor.U_Bridge2 = aReadedRegs[39];
                sCurrentSensor.U_Pellistor = aReadedRegs[40];
                sCurrentSensor.U_Heat = aReadedRegs[41];
                sCurrentSensor.ADC_Lo = aReadedRegs[42];
                sCurrentSensor.ADC_Hi = aReadedRegs[43];
                sCurrentSensor.Work_Time1 = aReadedRegs[44];
                sCurrentSensor.Work_Time2 = aReadedRegs[45];
                sCurrentSensor.Work_Conc1 = aReadedRegs[46];
                sCurrentSensor.Work_Conc2 = aReadedRegs[47];
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Reads 32 input registers starting at address 26, that is 26 to 57, into aReadedRegs. No
        /// catch here tests for broadcast, so every failure reaches the caller.
        /// </summary>
        public static void readMipexValues(ref Utils.structMipexUsage sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();
                aReadedRegs = Modbus.ReadRegistersINPUT(Program.hConnection.Port, Program.MODBUS_ADDRESS, 26, 32);
                Program.hConnection.ClosePort();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Reads holding registers 216 and 217 into Zavod_Data_0 and Zavod_Data_1.
        /// writeHoldValuesDate writes the same pair back.
        /// </summary>
        public static void readConfigDate(ref Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();

                try
                {
                    aReadedRegs = Modbus.ReadRegistersHOLD(Program.hConnection.Port, Program.MODBUS_ADDRESS, 216, 2);
                }
                catch (Exception)
                {
                    // Same broadcast rule as readConfigValues: after a swallowed failure, the two
                    // fields are copied from aReadedRegs as the previous call left it.
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                sCurrentValues.Zavod_Data_0 = aReadedRegs[0];
                sCurrentValues.Zavod_Data_1 = aReadedRegs[1];

                Program.hConnection.ClosePort();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// value must have at least 3 elements: [0] and [1] receive input registers 366 and 367,
        /// and [2] receives input register 256. No failure is rethrown. For a specific slave a
        /// failure sets the DISABLE_Tables bit of Program.DEVICE_DISABLE_FEATURES instead, and
        /// value keeps whatever was stored before the failure.
        /// </summary>
        public static void readHWInfo(ref ushort[] value)
        {
            try
            {
                Program.hConnection.OpenPort();

                aReadedRegs = new ushort[2];
                // Input registers 366 and 367 are copied into value[0] and value[1] before
                // register 256 is requested. A failure in the second read therefore leaves the
                // first two elements already updated.
                aReadedRegs = Modbus.ReadRegistersINPUT(Program.hConnection.Port, Program.MODBUS_ADDRESS, 366, 2);
                value[0] = aReadedRegs[0];
                value[1] = aReadedRegs[1];

                aReadedRegs = new ushort[1];
                aReadedRegs = Modbus.ReadRegistersINPUT(Program.hConnection.Port, Program.MODBUS_ADDRESS, 256, 1);
                value[2] = aReadedRegs[0];

                Program.hConnection.ClosePort();
            }
            catch (Exception)
            {
                // For the broadcast address this catch does nothing, so neither an exception nor
                // the DISABLE_Tables bit records the failure.
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) Program.DEVICE_DISABLE_FEATURES = BitOperations.setBit(Program.DEVICE_DISABLE_FEATURES, (int)Utils.eDisablesFields.DISABLE_Tables, 1);
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Writes codeMode to the single register at Address on Program.MODBUS_ADDRESS, in its own
        /// open and close cycle. A 100 ms pause follows the opening and another follows the
        /// closing, so each call costs at least 200 ms. The other methods here call it with
        /// register 12 for lock, unlock and save codes and with register 3 for state bits. Because
        /// it closes the port itself, a caller that had the port open finds it closed on return.
        /// </summary>
        public static void writeCodeToDevice(byte Address, ushort codeMode)
        {
            try
            {
                Program.hConnection.OpenPort();

                System.Threading.Thread.Sleep(100);
                Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, Address, codeMode);

                Program.hConnection.ClosePort();
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Same single-register write with no pauses, but sent to slave Old instead of
        /// Program.MODBUS_ADDRESS. The broadcast test still checks Program.MODBUS_ADDRESS, so
        /// whether a failure is swallowed does not depend on Old.
        /// </summary>
        public static void writeCodeToDeviceOldAddres(byte Address, ushort codeMode, byte Old)
        {
            try
            {
                Program.hConnection.OpenPort();

                Modbus.WriteRegister(Program.hConnection.Port, Old, Address, codeMode);

                Program.hConnection.ClosePort();
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }


        /// <summary>
        /// Same single write to Program.MODBUS_ADDRESS, but the register address is 16 bits wide,
        /// there are no pauses here, and Delays is passed straight to
        /// Modbus.WriteRegisterWithDelay.
        /// </summary>
        public static void writeCodeToDeviceWithDelays(ushort Address, ushort codeMode, int Delays)
        {
            try
            {
                Program.hConnection.OpenPort();

                Modbus.WriteRegisterWithDelay(Program.hConnection.Port, Program.MODBUS_ADDRESS, Address, codeMode, Delays);

                Program.hConnection.ClosePort();

            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }


        /// <summary>
        /// Writes Config_RS_AddressAndSpeed and Config_HART_Address to registers 1 and 2. It then
        /// decodes the first of them into a slave id and serial line settings and stores those
        /// through Utils.saveModbusId and Utils.saveConnectionPort.
        /// </summary>
        public static void writeConnectValues(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();

                // Записываем регистры, которые попадают в разные группы регистров [1, 2]
                aReadedRegs = new ushort[2];

                aReadedRegs[0] = sCurrentValues.Config_RS_AddressAndSpeed;
                aReadedRegs[1] = sCurrentValues.Config_HART_Address;

                // Registers 1 and 2 go out in one request, still addressed to
                // Program.MODBUS_ADDRESS. If a specific slave fails, the save steps below are
                // skipped; a broadcast gets no reply and is saved all the same.
                try
                {
                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 1, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                Program.hConnection.ClosePort();

                // ShortToBytes splits the register into two bytes. v[0] is saved as the Modbus id,
                // and v[1] is the line code decoded below.
                var v = BitOperations.ShortToBytes(sCurrentValues.Config_RS_AddressAndSpeed);

                var lineCode = v[1];
                // Bits 4 and 5 of the line code select parity: 0 is None, 1 is Odd, 2 is Even and
                // 3 is Unknown. For line code 0x53, (0x53 & 0x30) >> 4 is 1, which gives Odd.
                string parity = ((lineCode & 0x30) >> 4).ToString();

                if (parity == "0")
                {
                    parity = "None";
                }
                else if (parity == "1")
                {
                    parity = "Odd";
                }
                else if (parity == "2")
                {
                    parity = "Even";
                }
                else
                {
                    parity = "Unknown";
                }

                // Bit 6 selects the stop bits, with 0 meaning one and 1 meaning two. For 0x53,
                // (0x53 & 0x40) >> 6 is 1, which gives the string "2".
                string stopBit = ((lineCode & 0x40) >> 6).ToString();

                if (stopBit == "0")
                {
                    stopBit = "1";
                }
                else if (stopBit == "1")
                {
                    stopBit = "2";
                }
                else
                {
                    stopBit = "Unknown";
                }

                // The low four bits form a speed code looked up in SpeedCodeHelper.codeToSpeed,
                // and a code missing from that table falls back to 9600. For 0x53 the code is 0x53
                // & 0x0F, which is 3.
                var speedCode = (byte)(lineCode & 0x0F);
                var dict = Allebex.FormMainView.SpeedCodeHelper.codeToSpeed;
                int connectionSpeed = dict.ContainsKey(speedCode) ? dict[speedCode] : 9600;

                // saveModbusId receives v[0], and saveConnectionPort receives the speed with the
                // parity and stop-bit strings built above. An exception from either save reaches
                // the caller for a specific slave and is swallowed for broadcast.
                Utils.saveModbusId(v[0]);
                Utils.saveConnectionPort((uint)connectionSpeed, parity, stopBit);
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }

        }

        public static void writeSerialValues(Utils.structDgsConfig sCurrentValues)
        {
            // Sequence: unlock with CODE_SET_SERIAL_NUMBER in register 12, write registers 20 and
            // 21 in one request, wait 500 ms, then lock again with DEF_CODE_MODE_LOCK.
            // writeCodeToDevice opens and closes the port itself, so the unlock runs before
            // OpenPort and the port is closed again before the lock.
            try
            {
                // Разрешаем запись в параметры 20-29
                try
                {
                    // For a specific slave, a failed unlock is rethrown here and again by the
                    // outer catch, so the serial registers are not written. For broadcast the
                    // sequence continues.
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.CODE_SET_SERIAL_NUMBER);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                // writeCodeToDevice closed the port when it returned, so the port is reopened for
                // the two-register write.
                Program.hConnection.OpenPort();

                try
                {
                    // Записываем регистры, которые попадают в разные группы регистров [20, 21]
                    aReadedRegs = new ushort[2];

                    aReadedRegs[0] = sCurrentValues.Config_Serial_Hi;
                    aReadedRegs[1] = sCurrentValues.Config_Serial_Lo;

                    // Register 20 receives Config_Serial_Hi and register 21 receives
                    // Config_Serial_Lo in a single request, the same positions readConfigValues
                    // reads them from.
                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 20, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                // The port is closed before the lock step because writeCodeToDevice opens the port
                // on its own.
                Program.hConnection.ClosePort();

                System.Threading.Thread.Sleep(500);

                // Запрещаем запись в параметры 20-29
                try
                {
                    // For a specific slave, a failed serial write was rethrown above, so this lock
                    // code is sent only after a successful write. For broadcast it is sent after
                    // any outcome.
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.DEF_CODE_MODE_LOCK);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Writes registers 5 and 6 one at a time, between DEF_CODE_MODE_UNLOCK and
        /// CODE_CALIB_SAVE in register 12. Counting the pauses inside writeCodeToDevice, this
        /// sleeps 1.9 s in total.
        /// </summary>
        private static void writeThreshold(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                writeCodeToDevice(12, (ushort)Utils.SecureCode.DEF_CODE_MODE_UNLOCK);
                System.Threading.Thread.Sleep(1000);

                // The port is reopened because writeCodeToDevice closed it. The two
                // single-register writes then share this one open port.
                Program.hConnection.OpenPort();
                
                try
                {
                    // Register 5 receives Config_ValueLow and register 6 receives Config_ValueHigh
                    // in separate requests 200 ms apart, not in one block write.
                    Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, 5, sCurrentValues.Config_ValueLow);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
                System.Threading.Thread.Sleep(200);

                try
                {
                    Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, 6, sCurrentValues.Config_ValueHigh);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                // The port is closed before writeCodeToDevice reopens it for the save code.
                Program.hConnection.ClosePort();

                writeCodeToDevice(12, (ushort)Utils.SecureCode.CODE_CALIB_SAVE);
                System.Threading.Thread.Sleep(300);
            }
            catch (Exception)
            {
                // For a specific slave, any failure, including in the unlock, skips the remaining
                // steps, so CODE_CALIB_SAVE is not sent.
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }


        /// <summary>
        /// Writes one register for each checked grid row. Column 2 of each row is read as the check
        /// mark. A row is written only when that cell holds a bool true and its index has an entry
        /// in RowIndexToAddress. All writes share the one port opened here.
        /// </summary>
        public static void writeSelectedRegisters(Utils.structDgsConfig sCurrentValues, DataGridView dataGridView)
        {
            try
            {
                Program.hConnection.OpenPort();

                // Маппинг индекса строки к адресу регистра
                Dictionary<ushort, ushort> RowIndexToAddress = new Dictionary<ushort, ushort>
                {
                    {HoldRegistersRowIndex.Settings, HoldRegistersAddress.Config_Settings },   // Config_Settings
                    {HoldRegistersRowIndex.ValueLow, HoldRegistersAddress.Config_ValueLow },   // Config_ValueLow
                    {HoldRegistersRowIndex.ValueHigh, HoldRegistersAddress.Config_ValueHigh },   // Config_ValueHigh
                    {HoldRegistersRowIndex.ThresholdAlarm1, HoldRegistersAddress.Config_Limit1 },   // Config_Limit1
                    {HoldRegistersRowIndex.ThresholdAlarm2, HoldRegistersAddress.Config_Limit2 },   // Config_Limit2
                    {HoldRegistersRowIndex.Histerezis, HoldRegistersAddress.Config_Histerezis },   // Config_Histerezis
                    {HoldRegistersRowIndex.TimeLimit, HoldRegistersAddress.Config_TimeLimit },   // Config_TimeLimit
                    {HoldRegistersRowIndex.TimeReset, HoldRegistersAddress.Config_TimeReset },   // Config_TimeReset
                    {HoldRegistersRowIndex.CalibMode, HoldRegistersAddress.Config_Calib_Mode },   // Config_Calib_Mode
                    {HoldRegistersRowIndex.Calib_Conc, HoldRegistersAddress.Config_Calib_Conc },   // Config_Calib_Conc
                    {HoldRegistersRowIndex.Calib_MagnetConc, HoldRegistersAddress.Config_Calib_MagnetConc },  // Config_Calib_MagnetConc
                    {HoldRegistersRowIndex.Iout_Init, HoldRegistersAddress.Config_Iout_Init },   // Config_Iout_Init
                    {HoldRegistersRowIndex.Iout_Service, HoldRegistersAddress.Config_Iout_Service },   // Config_Iout_Service
                    {HoldRegistersRowIndex.Iout_Measure, HoldRegistersAddress.Config_Iout_Measure },   // Config_Iout_Measure
                    {HoldRegistersRowIndex.DeadZone, HoldRegistersAddress.Config_DeadZone },   // Config_DeadZone
                    {HoldRegistersRowIndex.KoeffScale, HoldRegistersAddress.Config_KoeffScale }    // Config_KoeffScale
                };

                // Returns the struct field for a row and covers the same 16 row constants as the
                // map. HoldRegistersRowIndex members must be compile-time constants to serve as
                // case labels. The lambda is called only after the ContainsKey test, so its
                // default of 0 is not reached for mapped rows.
                Func<int, ushort> GetValueByRowIndex = (rowIndex) =>
                {
                    switch (rowIndex)
                    {
                        case HoldRegistersRowIndex.Settings: return sCurrentValues.Config_Settings;
                        case HoldRegistersRowIndex.ValueLow: return sCurrentValues.Config_ValueLow;
                        case HoldRegistersRowIndex.ValueHigh: return sCurrentValues.Config_ValueHigh;
                        case HoldRegistersRowIndex.ThresholdAlarm1: return sCurrentValues.Config_Limit1;
                        case HoldRegistersRowIndex.ThresholdAlarm2: return sCurrentValues.Config_Limit2;
                        case HoldRegistersRowIndex.Histerezis: return sCurrentValues.Config_Histerezis;
                        case HoldRegistersRowIndex.TimeLimit: return sCurrentValues.Config_TimeLimit;
                        case HoldRegistersRowIndex.TimeReset: return sCurrentValues.Config_TimeReset;
                        case HoldRegistersRowIndex.CalibMode: return sCurrentValues.Config_Calib_Mode;
                        case HoldRegistersRowIndex.Calib_Conc: return sCurrentValues.Config_Calib_Conc;
                        case HoldRegistersRowIndex.Calib_MagnetConc: return sCurrentValues.Config_Calib_MagnetConc;
                        case HoldRegistersRowIndex.Iout_Init: return sCurrentValues.Config_Iout_Init;
                        case HoldRegistersRowIndex.Iout_Service: return sCurrentValues.Config_Iout_Service;
                        case HoldRegistersRowIndex.Iout_Measure: return sCurrentValues.Config_Iout_Measure;
                        case HoldRegistersRowIndex.DeadZone: return sCurrentValues.Config_DeadZone;
                        case HoldRegistersRowIndex.KoeffScale: return sCurrentValues.Config_KoeffScale;
                        default: return 0;
                    }
                };

                // The grid row index doubles as the dictionary key. Grid row n must therefore be
                // the row whose HoldRegistersRowIndex constant equals n.
                for (ushort rowIndex = 0; rowIndex < dataGridView.RowCount; rowIndex++)
                {
                    bool isChecked = false;
                    var val = dataGridView.Rows[rowIndex].Cells[2].Value;

                    // A null cell or any value that is not a bool counts as unchecked.
                    if ((val is bool boolVal) && boolVal)
                    {
                        isChecked = true;
                    }
                    
                    if (isChecked && RowIndexToAddress.ContainsKey(rowIndex))
                    {
                        ushort address = RowIndexToAddress[rowIndex];
                        ushort value = GetValueByRowIndex(rowIndex);

                        try
                        {
                            // Each checked row is a separate single-register request. For a
                            // specific slave a failure stops the loop, and the registers already
                            // written stay written.
                            Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, address, value);
                        }
                        catch (Exception)
                        {
                            if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Writes Config_KoeffScale_Sensor, Config_ADC_Lo and Config_ADC_Hi to holding registers
        /// 24, 25 and 26 in one request. These are the positions readConfigValues reads them from.
        /// </summary>
        public static void writeHoldValuesADC(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                // Closing before opening makes the request start on a newly opened port even when
                // an earlier step left one open.
                Program.hConnection.ClosePort();
                Program.hConnection.OpenPort();

                // Записываем регистры [24-26]
                aReadedRegs = new ushort[3];

                aReadedRegs[0] = sCurrentValues.Config_KoeffScale_Sensor;
                aReadedRegs[1] = sCurrentValues.Config_ADC_Lo;
                aReadedRegs[2] = sCurrentValues.Config_ADC_Hi;

                try
                {
                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 24, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        public static void writeHoldValuesDate(Utils.structDgsConfig sCurrentValues)
        {
            // This uses the same unlock, write, 500 ms pause and lock sequence as
            // writeSerialValues, with CODE_SET_SERIAL_NUMBER sent before registers 216 and 217
            // are written.
            try
            {
                // Разрешаем запись в параметры 20-29
                try
                {
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.CODE_SET_SERIAL_NUMBER);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                // writeCodeToDevice closed the port on return, so the port is reopened for the
                // date write.
                Program.hConnection.OpenPort();

                try
                {
                    // Записываем регистры, которые попадают в разные группы регистров [216, 217]
                    aReadedRegs = new ushort[2];

                    // Zavod_Data_0 goes to register 216 and Zavod_Data_1 to register 217, the pair
                    // that readConfigDate reads.
                    aReadedRegs[0] = sCurrentValues.Zavod_Data_0;
                    aReadedRegs[1] = sCurrentValues.Zavod_Data_1;

                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 216, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                // The port is closed before the lock write, which opens its own port through
                // writeCodeToDevice.
                Program.hConnection.ClosePort();

                System.Threading.Thread.Sleep(500);

                // Запрещаем запись в параметры 20-29
                try
                {
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.DEF_CODE_MODE_LOCK);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                // For a specific slave, a failed unlock or date write ends the method here with a
                // rethrow, so the lock code is not sent.
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Writes Config_SensorType alone to holding register 27, as a one-element block write
        /// rather than a single-register write.
        /// </summary>
        public static void writeHoldTypeSensor(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();

                // Записываем регистр [27]
                aReadedRegs = new ushort[1];

                aReadedRegs[0] = sCurrentValues.Config_SensorType;

                try
                {
                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 27, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        /// <summary>
        /// Writes the sixteen fields from Config_Settings to Config_KoeffScale to holding registers
        /// 4 to 19 in one request. Array index i goes to register 4 + i, so index 15,
        /// Config_KoeffScale, lands in register 19, where readConfigValues reads it.
        /// </summary>
        public static void writeHoldValues_B(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();

                // Записываем регистры, которые попадают в разные группы регистров [4, 16]
                aReadedRegs = new ushort[16];

                aReadedRegs[0] = sCurrentValues.Config_Settings;
                aReadedRegs[1] = sCurrentValues.Config_ValueLow;
                aReadedRegs[2] = sCurrentValues.Config_ValueHigh;
                aReadedRegs[3] = sCurrentValues.Config_Limit1;
                aReadedRegs[4] = sCurrentValues.Config_Limit2;
                aReadedRegs[5] = sCurrentValues.Config_Histerezis;
                aReadedRegs[6] = sCurrentValues.Config_TimeLimit;
                aReadedRegs[7] = sCurrentValues.Config_TimeReset;
                aReadedRegs[8] = sCurrentValues.Config_Calib_Mode;
                aReadedRegs[9] = sCurrentValues.Config_Calib_Conc;
                aReadedRegs[10] = sCurrentValues.Config_Calib_MagnetConc;
                aReadedRegs[11] = sCurrentValues.Config_Iout_Init;
                aReadedRegs[12] = sCurrentValues.Config_Iout_Service;
                aReadedRegs[13] = sCurrentValues.Config_Iout_Measure;
                aReadedRegs[14] = sCurrentValues.Config_DeadZone;
                aReadedRegs[15] = sCurrentValues.Config_KoeffScale;

                try
                {
                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 4, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }



        /// <summary>
        /// Same block write as writeHoldValues_B: holding registers 4 to 19 from the sixteen
        /// fields, in the order readConfigValues reads them. No unlock code is sent before it.
        /// </summary>
        public static void writeHoldValues(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                Program.hConnection.OpenPort();

                // Записываем регистры, которые попадают в разные группы регистров [4, 16]
                aReadedRegs = new ushort[16];

                aReadedRegs[0] = sCurrentValues.Config_Settings;
                aReadedRegs[1] = sCurrentValues.Config_ValueLow;
                aReadedRegs[2] = sCurrentValues.Config_ValueHigh;
                aReadedRegs[3] = sCurrentValues.Config_Limit1;
                aReadedRegs[4] = sCurrentValues.Config_Limit2;
                aReadedRegs[5] = sCurrentValues.Config_Histerezis;
                aReadedRegs[6] = sCurrentValues.Config_TimeLimit;
                aReadedRegs[7] = sCurrentValues.Config_TimeReset;
                aReadedRegs[8] = sCurrentValues.Config_Calib_Mode;
                aReadedRegs[9] = sCurrentValues.Config_Calib_Conc;
                aReadedRegs[10] = sCurrentValues.Config_Calib_MagnetConc;
                aReadedRegs[11] = sCurrentValues.Config_Iout_Init;
                aReadedRegs[12] = sCurrentValues.Config_Iout_Service;
                aReadedRegs[13] = sCurrentValues.Config_Iout_Measure;
                aReadedRegs[14] = sCurrentValues.Config_DeadZone;
                aReadedRegs[15] = sCurrentValues.Config_KoeffScale;

                try
                {
                    Modbus.WriteRegisters(Program.hConnection.Port, Program.MODBUS_ADDRESS, 4, aReadedRegs);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        // Функция для выполнения Кalibrate 0
        public static void executeCalibrateZero()
        {
            // Zero calibration: register 13 is set to 0, then after 1 s CODE_CALIB_SAVE goes to
            // register 12, and after another 1 s register 12 is cleared. Counting the pauses
            // inside writeCodeToDevice, this waits about 2.4 s.
            try
            {
                // This port serves only the write to register 13. The writeCodeToDevice call below
                // opens and closes the port itself, which leaves the port closed afterwards.
                Program.hConnection.OpenPort();

                try
                {
                    // readConfigValues reads Config_Calib_Conc from register 13. Here the constant
                    // 0 goes there instead of a value from a struct.
                    Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, 13, 0x0000);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                System.Threading.Thread.Sleep(1000);

                try
                {
                    // For a specific slave, a failure here is rethrown by this catch and then by
                    // the outer one, so the lock code is not sent.
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.CODE_CALIB_SAVE);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                System.Threading.Thread.Sleep(1000);

                try
                {
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.DEF_CODE_MODE_LOCK);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }

        // Функция для выполнения Кalibrate
        public static void executeCalibrate(Utils.structDgsConfig sCurrentValues)
        {
            // Register 13 gets Config_Calib_Conc, then CODE_CALIB_SAVE goes to register 12, then
            // DEF_CODE_MODE_LOCK goes to register 12. Unlike executeCalibrateZero, all three
            // writes go directly over the port opened here. With the 300 ms and 3 s waits, the
            // call blocks for at least 3.3 s.
            try
            {
                Program.hConnection.OpenPort();

                try
                {
                    // Register 13 receives Config_Calib_Conc, the same register that
                    // executeCalibrateZero sets to 0.
                    Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, 13, sCurrentValues.Config_Calib_Conc);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                System.Threading.Thread.Sleep(300);

                try
                {
                    // The save code goes straight through Modbus.WriteRegister on the open port,
                    // so the 200 ms of pauses inside writeCodeToDevice do not apply.
                    Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, 12, (ushort)Utils.SecureCode.CODE_CALIB_SAVE);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }

                System.Threading.Thread.Sleep(3000);

                try
                {
                    // For a specific slave, a failure in either earlier write has already left the
                    // method, so the lock code follows only successful writes.
                    Modbus.WriteRegister(Program.hConnection.Port, Program.MODBUS_ADDRESS, 12, (ushort)Utils.SecureCode.DEF_CODE_MODE_LOCK);
                }
                catch (Exception)
                {
                    if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
                }
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                Program.hConnection.ClosePort();
            }
        }


        /// <summary>
        /// Drives register 3 around the threshold update. It sets register 3 to 128 first when
        /// needed, writeThreshold then writes registers 5 and 6, a lock code follows, and register
        /// 3 is set to 0 and back to 128.
        /// </summary>
        public static void WriteValueLowAndHigh(Utils.structDgsConfig sCurrentValues)
        {
            try
            {
                // Nothing is written at all unless FLAG_ZENTARIA_USER is set on the main window.
                if (Program.fWindow_Main.FLAG_ZENTARIA_USER)
                {
                    // включить Запрет реле
                    if (((Program.hDgsConfig.Config_State & 0x80) >> 7) != 1)
                    {
                        // The test reads bit 7 (0x80) of the cached
                        // Program.hDgsConfig.Config_State, not of sCurrentValues, and 128 is that
                        // same bit. With Config_State 0x0085 the bit is 1, so this write is
                        // skipped.
                        writeCodeToDevice(3, 128);
                        System.Threading.Thread.Sleep(300);
                    }

                    // writeThreshold swallows its own failures only for broadcast. For a specific
                    // slave its exception reaches this method's catch and is rethrown, so register
                    // 3 is not cleared or restored.
                    writeThreshold(sCurrentValues);
                    System.Threading.Thread.Sleep(300);
                    // writeThreshold already ends with CODE_CALIB_SAVE in register 12; this step
                    // writes DEF_CODE_MODE_LOCK there.
                    writeCodeToDevice(12, (ushort)Utils.SecureCode.DEF_CODE_MODE_LOCK);
                    System.Threading.Thread.Sleep(300);
                    // Register 3 is cleared and then set back to 128, so the sequence ends with
                    // 128 in register 3 whether or not the first write ran.
                    writeCodeToDevice(3, 0);
                    System.Threading.Thread.Sleep(300);
                    writeCodeToDevice(3, 128);
                    System.Threading.Thread.Sleep(300);
                }
            }
            catch (Exception)
            {
                if (Program.MODBUS_ADDRESS != ModbusOperations.BROADCAST_ADDRESS) throw;
            }
            finally
            {
                // This method never opens the port itself, because each step opens and closes its
                // own. The finally only makes sure the port is closed on exit.
                Program.hConnection.ClosePort();
            }
        }
    }
}
