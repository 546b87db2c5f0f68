// Stand-in for the gas detector: a Modbus RTU slave on the device end of a pseudo-terminal pair.
// DeviceStub.exe <device end> [h<register>=<value> | i<register>=<value> ...]
// Holding register 1 holds the address (low byte) and the line code (high byte), default 0x0301:
// address 1, 9600 8N1. On start it sends the 16-byte announcement, e.g. "001-9600-1-NON", then answers
// functions 0x03, 0x04, 0x06 and 0x10 at its address, applies writes to address 0 without a reply,
// and prints every applied write as "h<register>=<value>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

static class DeviceStub
{
    static ushort[] hold = new ushort[512];
    static ushort[] input = new ushort[512];
    static int[] speeds = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
    static string[] parities = { "NON", "ODD", "EVE", "NON" };

    static void Main(string[] args)
    {
        hold[1] = 0x0301;
        for (int i = 1; i < args.Length; i++)
        {
            string[] pair = args[i].Substring(1).Split('=');
            (args[i][0] == 'h' ? hold : input)[int.Parse(pair[0])] = ushort.Parse(pair[1]);
        }
        var rx = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var tx = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite);

        int line = hold[1] >> 8;
        string announce = string.Format("{0:D3}-{1}-{2}-{3}", hold[1] & 0xFF, speeds[line & 0x07],
            (line & 0x40) != 0 ? 2 : 1, parities[(line & 0x30) >> 4]).PadRight(16);
        Send(tx, Encoding.ASCII.GetBytes(announce));
        Console.WriteLine("announced " + announce.Trim());

        var frame = new List<byte>();
        byte[] buffer = new byte[256];
        int read;
        while ((read = rx.Read(buffer, 0, buffer.Length)) > 0)
        {
            for (int i = 0; i < read; i++) frame.Add(buffer[i]);
            int length = FrameLength(frame);
            while (length > 0 && frame.Count >= length)
            {
                byte[] request = frame.GetRange(0, length).ToArray();
                frame.RemoveRange(0, length);
                ushort crc = Allebex.Modbus.Crc16(request, length - 2);
                if (request[length - 2] == (byte)crc && request[length - 1] == (byte)(crc >> 8))
                    Answer(tx, request);
                else
                    frame.Clear();
                length = FrameLength(frame);
            }
            if (length < 0) frame.Clear();
        }
    }

    // Length of the frame at the head of the buffer, 0 while unknown, -1 for an unknown function.
    static int FrameLength(List<byte> frame)
    {
        if (frame.Count < 2) return 0;
        switch (frame[1])
        {
            case 0x03: case 0x04: case 0x06: return 8;
            case 0x10: return frame.Count < 7 ? 0 : 9 + frame[6];
            default: return -1;
        }
    }

    static void Answer(Stream tx, byte[] request)
    {
        byte slave = request[0], function = request[1];
        int address = hold[1] & 0xFF;
        if (slave != address && slave != 0) return;
        int start = Word(request, 2), count = Word(request, 4);
        var reply = new List<byte> { slave, function };
        ushort[] table = function == 0x04 ? input : hold;
        int end = function == 0x06 ? start + 1 : start + count;
        if (end > table.Length)
        {
            reply[1] |= 0x80;
            reply.Add(2);
        }
        else if (function == 0x03 || function == 0x04)
        {
            reply.Add((byte)(count * 2));
            for (int i = start; i < end; i++) { reply.Add((byte)(table[i] >> 8)); reply.Add((byte)table[i]); }
        }
        else
        {
            if (function == 0x06) Write(start, (ushort)count);
            else for (int i = 0; i < count; i++) Write(start + i, Word(request, 7 + i * 2));
            for (int i = 2; i < 6; i++) reply.Add(request[i]);
        }
        if (slave == 0) return;
        ushort crc = Allebex.Modbus.Crc16(reply.ToArray(), reply.Count);
        reply.Add((byte)crc);
        reply.Add((byte)(crc >> 8));
        Send(tx, reply.ToArray());
    }

    static void Write(int register, ushort value)
    {
        hold[register] = value;
        Console.WriteLine("h{0}={1}", register, value);
    }

    static ushort Word(byte[] data, int offset)
    {
        return (ushort)((data[offset] << 8) | data[offset + 1]);
    }

    static void Send(Stream tx, byte[] data)
    {
        tx.Write(data, 0, data.Length);
        tx.Flush();
    }
}
