/*
 * Sends Modbus requests over a serial port supplied by the caller and parses the replies. Every
 * public call goes through Exchange, which packs the words, appends the CRC, writes the frame and
 * reads a reply whose length the caller fixes in advance. Reads (0x03, 0x04) share ReadRegisters,
 * and writes (0x06, 0x10) expect a 4-byte echo. Exception replies, a bad CRC and a wrong header
 * throw ModbusException, while a silent device ends in the port's TimeoutException.
 */
using System;
using System.IO.Ports;

namespace Modbus
{
    public class ModbusException : Exception
    {
        public ModbusException(string message) : base(message)
        {
        }
    }
}

namespace Allebex
{
    /// <summary>
    /// Modbus RTU master: каждый запрос - один кадр (адрес, функция, данные, CRC-16 младшим байтом вперёд),
    /// ответ читается с таймаутами порта. Регистры передаются старшим байтом вперёд.
    /// </summary>
    public static class Modbus
    {
        public static ushort[] ReadRegistersHOLD(SerialPort port, byte slave, ushort start, ushort count)
        {
            return ReadRegisters(port, slave, 0x03, start, count);
        }

        public static ushort[] ReadRegistersINPUT(SerialPort port, byte slave, ushort start, ushort count)
        {
            return ReadRegisters(port, slave, 0x04, start, count);
        }

        public static void WriteRegister(SerialPort port, byte slave, ushort address, ushort value)
        {
            WriteRegisterWithDelay(port, slave, address, value, 0);
        }

        public static void WriteRegisterWithDelay(SerialPort port, byte slave, ushort address, ushort value, int delay)
        {
            // Function 0x06 sends the address and the value with no byte count. The device echoes
            // both back, so the reply carries 4 data bytes. A positive delay pauses between
            // sending and reading.
            Exchange(port, slave, 0x06, new ushort[] { address, value }, -1, 4, delay);
        }

        public static void WriteRegisters(SerialPort port, byte slave, ushort start, ushort[] values)
        {
            // The words are start, count, then the values. For example, three values give five
            // words, and with byteCountAt 2 the byte count is (5-2)*2 = 6. The reply echoes start
            // and count, which is 4 bytes.
            ushort[] words = new ushort[values.Length + 2];
            words[0] = start;
            words[1] = (ushort)values.Length;
            Array.Copy(values, 0, words, 2, values.Length);
            // После адреса и количества идёт счётчик байт данных
            Exchange(port, slave, 0x10, words, 2, 4, 0);
        }

        private static ushort[] ReadRegisters(SerialPort port, byte slave, byte function, ushort start, ushort count)
        {
            // The reply data is one byte count plus two bytes per register, so count 3 expects
            // 2+7+2 = 11 bytes. Register i sits at bytes 3+2i (high) and 4+2i (low).
            byte[] reply = Exchange(port, slave, function, new ushort[] { start, count }, -1, 1 + count * 2, 0);
            ushort[] registers = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                registers[i] = (ushort)((reply[3 + i * 2] << 8) | reply[4 + i * 2]);
            }
            return registers;
        }

        /// <summary>
        /// Отправляет кадр из слов words (перед словом с индексом byteCountAt - счётчик байт остальных слов, -1 - без него)
        /// и возвращает ответ длиной 2 + replyData + 2 байт.
        /// </summary>
        private static byte[] Exchange(SerialPort port, byte slave, byte function, ushort[] words, int byteCountAt, int replyData, int delay)
        {
            // The length counts address and function, two bytes per word and an optional byte
            // count, and the CRC adds two more. Example: a read with {start, count} gives 2+4 = 6,
            // which makes an 8-byte frame.
            int length = 2 + words.Length * 2 + (byteCountAt < 0 ? 0 : 1);
            byte[] request = new byte[length + 2];
            request[0] = slave;
            request[1] = function;
            int n = 2;
            for (int i = 0; i < words.Length; i++)
            {
                if (i == byteCountAt) request[n++] = (byte)((words.Length - i) * 2);
                request[n++] = (byte)(words[i] >> 8);
                request[n++] = (byte)words[i];
            }
            PutCrc(request, length);

            // Bytes left from earlier traffic are dropped, so the reply read below starts with
            // this exchange.
            port.DiscardInBuffer();
            port.Write(request, 0, request.Length);
            if (delay > 0) System.Threading.Thread.Sleep(delay);

            // Ответ-исключение (5 байт) короче любого нормального ответа
            byte[] reply = new byte[2 + replyData + 2];
            // The first 5 bytes are read alone because an exception reply has only 5. Asking for
            // the full length at once would wait for bytes that never arrive.
            ReadExactly(port, reply, 0, 5);
            if (reply[1] == (function | 0x80))
            {
                CheckCrc(reply, 5);
                // global:: is needed because inside Allebex the name Modbus resolves to this
                // static class, not to the namespace of the exception.
                throw new global::Modbus.ModbusException("Устройство вернуло исключение " + reply[2]);
            }
            ReadExactly(port, reply, 5, reply.Length - 5);
            CheckCrc(reply, reply.Length);
            // A reply from another slave or for another function throws even when its CRC is
            // valid.
            if (reply[0] != slave || reply[1] != function)
                throw new global::Modbus.ModbusException("Ответ не от того устройства или не на ту функцию");
            return reply;
        }

        private static void ReadExactly(SerialPort port, byte[] buffer, int offset, int count)
        {
            // SerialPort.Read may return fewer bytes than asked for, so the loop repeats until
            // count is filled. If nothing arrives within ReadTimeout, Read throws TimeoutException
            // and the loop ends.
            while (count > 0)
            {
                int read = port.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }

        private static void CheckCrc(byte[] frame, int length)
        {
            ushort crc = Crc16(frame, length - 2);
            // The CRC is stored low byte first, so CRC 0x1234 must appear as 0x34 and then 0x12.
            if (frame[length - 2] != (byte)crc || frame[length - 1] != (byte)(crc >> 8))
                throw new global::Modbus.ModbusException("Неверная контрольная сумма ответа");
        }

        private static void PutCrc(byte[] frame, int length)
        {
            ushort crc = Crc16(frame, length);
            frame[length] = (byte)crc;
            frame[length + 1] = (byte)(crc >> 8);
        }

        public static ushort Crc16(byte[] data, int length)
        {
            // Modbus CRC-16: it starts at 0xFFFF, and each byte is XORed into the low byte and
            // then shifted out bit by bit through the reflected polynomial 0xA001.
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    // When the bit shifted out is 1, the polynomial is XORed in, e.g. 0x0003
                    // becomes 0x0001 ^ 0xA001 = 0xA000.
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
