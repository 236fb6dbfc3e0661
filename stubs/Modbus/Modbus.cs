// Stand-in for the NModbus4 API that the Modbus/RESTful service uses (no Modbus package is served here): a small
// Modbus TCP slave with a default data store, only the members the service calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Modbus.Data;
using Modbus.Message;

namespace Modbus.Message
{
    public static class FunctionCodes
    {
        public const byte ReadCoils = 1;
        public const byte ReadInputs = 2;
        public const byte ReadHoldingRegisters = 3;
        public const byte ReadInputRegisters = 4;
        public const byte WriteSingleCoil = 5;
        public const byte WriteSingleRegister = 6;
        public const byte WriteMultipleCoils = 15;
        public const byte WriteMultipleRegisters = 16;
    }

    public class ModbusMessage
    {
        public byte FunctionCode { get; set; }

        /// <summary>The unit id followed by the PDU.</summary>
        public byte[] MessageFrame { get; set; }
    }
}

namespace Modbus.Data
{
    public enum ModbusDataType
    {
        HoldingRegister,
        InputRegister,
        Coil,
        Input
    }

    public class DiscriminatedUnion<TA, TB>
    {
        public TA A { get; set; }
        public TB B { get; set; }
    }

    public class DataStoreEventArgs : EventArgs
    {
        public ushort StartAddress { get; set; }
        public ModbusDataType ModbusDataType { get; set; }
        public DiscriminatedUnion<ReadOnlyCollection<bool>, ReadOnlyCollection<ushort>> Data { get; set; }
    }

    /// <summary>Each table is indexed from 1: wire address a is entry a + 1.</summary>
    public class DataStore
    {
        public List<bool> CoilDiscretes = new List<bool>(new bool[65536]);
        public List<bool> InputDiscretes = new List<bool>(new bool[65536]);
        public List<ushort> HoldingRegisters = new List<ushort>(new ushort[65536]);
        public List<ushort> InputRegisters = new List<ushort>(new ushort[65536]);

        public event EventHandler<DataStoreEventArgs> DataStoreWrittenTo;

        internal void WrittenTo(ushort startAddress, ModbusDataType type, bool[] bits, ushort[] registers)
        {
            DataStoreWrittenTo?.Invoke(this, new DataStoreEventArgs
            {
                StartAddress = startAddress,
                ModbusDataType = type,
                Data = new DiscriminatedUnion<ReadOnlyCollection<bool>, ReadOnlyCollection<ushort>>
                {
                    A = bits == null ? null : new ReadOnlyCollection<bool>(bits),
                    B = registers == null ? null : new ReadOnlyCollection<ushort>(registers)
                }
            });
        }
    }

    public static class DataStoreFactory
    {
        public static DataStore CreateDefaultDataStore()
        {
            return new DataStore();
        }
    }
}

namespace Modbus.Device
{
    public class ModbusSlaveRequestEventArgs : EventArgs
    {
        public ModbusMessage Message { get; set; }
    }

    public abstract class ModbusSlave : IDisposable
    {
        public byte UnitId { get; protected set; }
        public DataStore DataStore { get; set; }

        public event EventHandler<ModbusSlaveRequestEventArgs> ModbusSlaveRequestReceived;

        public abstract void Listen();

        public virtual void Dispose()
        {
        }

        /// <summary>Answers one request (unit id then PDU) from and into the data store.</summary>
        protected byte[] ApplyRequest(byte[] frame)
        {
            ModbusSlaveRequestReceived?.Invoke(this, new ModbusSlaveRequestEventArgs
            {
                Message = new ModbusMessage { FunctionCode = frame[1], MessageFrame = frame }
            });
            byte func = frame[1];
            int addr = frame.Length >= 4 ? frame[2] << 8 | frame[3] : 0;
            int val = frame.Length >= 6 ? frame[4] << 8 | frame[5] : 0;
            if (frame.Length < 6)
                return Exception(func, 3);
            switch (func)
            {
                case FunctionCodes.ReadCoils:
                case FunctionCodes.ReadInputs:
                    {
                        List<bool> table = func == FunctionCodes.ReadCoils ? DataStore.CoilDiscretes : DataStore.InputDiscretes;
                        if (val < 1 || val > 2000 || addr + val > 65535)
                            return Exception(func, 2);
                        byte[] pdu = new byte[2 + (val + 7) / 8];
                        pdu[0] = func;
                        pdu[1] = (byte)((val + 7) / 8);
                        for (int i = 0; i < val; i++)
                            if (table[addr + i + 1])
                                pdu[2 + i / 8] |= (byte)(1 << (i % 8));
                        return pdu;
                    }
                case FunctionCodes.ReadHoldingRegisters:
                case FunctionCodes.ReadInputRegisters:
                    {
                        List<ushort> table = func == FunctionCodes.ReadHoldingRegisters ? DataStore.HoldingRegisters : DataStore.InputRegisters;
                        if (val < 1 || val > 125 || addr + val > 65535)
                            return Exception(func, 2);
                        byte[] pdu = new byte[2 + val * 2];
                        pdu[0] = func;
                        pdu[1] = (byte)(val * 2);
                        for (int i = 0; i < val; i++)
                        {
                            pdu[2 + i * 2] = (byte)(table[addr + i + 1] >> 8);
                            pdu[3 + i * 2] = (byte)table[addr + i + 1];
                        }
                        return pdu;
                    }
                case FunctionCodes.WriteSingleCoil:
                    DataStore.CoilDiscretes[addr + 1] = val == 0xFF00;
                    DataStore.WrittenTo((ushort)addr, ModbusDataType.Coil, new[] { val == 0xFF00 }, null);
                    return frame.Skip(1).Take(5).ToArray();
                case FunctionCodes.WriteSingleRegister:
                    DataStore.HoldingRegisters[addr + 1] = (ushort)val;
                    DataStore.WrittenTo((ushort)addr, ModbusDataType.HoldingRegister, null, new[] { (ushort)val });
                    return frame.Skip(1).Take(5).ToArray();
                case FunctionCodes.WriteMultipleCoils:
                    {
                        if (val < 1 || addr + val > 65535 || frame.Length < 7 + (val + 7) / 8)
                            return Exception(func, 2);
                        bool[] bits = new bool[val];
                        for (int i = 0; i < val; i++)
                        {
                            bits[i] = (frame[7 + i / 8] >> (i % 8) & 1) != 0;
                            DataStore.CoilDiscretes[addr + i + 1] = bits[i];
                        }
                        DataStore.WrittenTo((ushort)addr, ModbusDataType.Coil, bits, null);
                        return frame.Skip(1).Take(5).ToArray();
                    }
                case FunctionCodes.WriteMultipleRegisters:
                    {
                        if (val < 1 || addr + val > 65535 || frame.Length < 7 + val * 2)
                            return Exception(func, 2);
                        ushort[] registers = new ushort[val];
                        for (int i = 0; i < val; i++)
                        {
                            registers[i] = (ushort)(frame[7 + i * 2] << 8 | frame[8 + i * 2]);
                            DataStore.HoldingRegisters[addr + i + 1] = registers[i];
                        }
                        DataStore.WrittenTo((ushort)addr, ModbusDataType.HoldingRegister, null, registers);
                        return frame.Skip(1).Take(5).ToArray();
                    }
                default:
                    return Exception(func, 1);
            }
        }

        private static byte[] Exception(byte func, byte code)
        {
            return new byte[] { (byte)(func | 0x80), code };
        }
    }

    public class ModbusTcpSlave : ModbusSlave
    {
        private readonly TcpListener listener;
        private volatile bool disposed;

        private ModbusTcpSlave(byte unitId, TcpListener tcpListener)
        {
            UnitId = unitId;
            listener = tcpListener;
        }

        public static ModbusTcpSlave CreateTcp(byte unitId, TcpListener tcpListener)
        {
            return new ModbusTcpSlave(unitId, tcpListener);
        }

        /// <summary>Returns at once; connections are served in the background.</summary>
        public override void Listen()
        {
            new Thread(() =>
            {
                try
                {
                    while (!disposed)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header = new byte[7];
                    while (!disposed && ReadFull(stream, header, 7))
                    {
                        int length = header[4] << 8 | header[5];
                        if (length < 2)
                            return;
                        byte[] frame = new byte[length];
                        frame[0] = header[6];
                        if (!ReadFull(stream, frame, length - 1, 1))
                            return;
                        if (frame[0] != UnitId)
                            continue;
                        byte[] pdu;
                        lock (this)
                        {
                            pdu = ApplyRequest(frame);
                        }
                        byte[] reply = new byte[7 + pdu.Length];
                        Array.Copy(header, reply, 4);
                        reply[4] = (byte)((pdu.Length + 1) >> 8);
                        reply[5] = (byte)(pdu.Length + 1);
                        reply[6] = frame[0];
                        Array.Copy(pdu, 0, reply, 7, pdu.Length);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static bool ReadFull(Stream stream, byte[] buffer, int count, int offset = 0)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, offset + done, count - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }

        public override void Dispose()
        {
            disposed = true;
        }
    }
}
