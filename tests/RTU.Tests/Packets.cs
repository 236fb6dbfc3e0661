using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DTU_Center;

namespace RTU.Tests
{
    /// <summary>Builds station packets as ChatServer reads them.</summary>
    public class Packets
    {
        public ushort StationID = 2;
        public byte Version = 5;
        public uint SendTime = 10;
        public ushort HeartbeatTime = 10;
        public byte Link = 1;
        public byte ErrCode = 0;
        public string Gps = "";
        public List<EventTable.Module> Modules = new List<EventTable.Module> { EventTable.M(255, "Local IO", 8, 1), EventTable.M(33, "MB_33", 4) };
        public uint DI = 5, DO = 3;
        public ushort[] AI = { 2048, 100 }, AO = { 1, 2 };
        public uint[] Counters = { 7, 8 };
        public byte Valid = 1;

        public byte[] Init() { return Build(0, w => ModuleData(w, 0), (ushort)(Gps != "" ? 1 : 0)); }
        public byte[] Realtime() { return Build(1, w => { ModuleData(w, 1); w.Write(Encoding.Default.GetBytes(Gps)); }, (ushort)Gps.Length); }
        public byte[] Heartbeat() { return Build(2, w => { }, 0, 0); }

        public byte[] SDFileList(params string[] names)
        {
            return Build(3, w =>
            {
                w.Write((byte)0); w.Write(1u); w.Write(0u); w.Write((uint)names.Length); w.Write((ushort)names.Length);
                foreach (string n in names)
                {
                    byte[] b = new byte[Global.iSDFileNameSize];
                    Encoding.Default.GetBytes(n).CopyTo(b, 0);
                    w.Write(b);
                }
            }, 0, 0);
        }

        private void ModuleData(BinaryWriter w, int type)
        {
            foreach (EventTable.Module m in Modules)
            {
                w.Write(EventTable.Name(m.Name));
                w.Write(new[] { m.Slave, Valid, m.DI, m.DO, m.AI, m.AO, m.Counter });
                if (type == 0)
                {
                    if (m.AI > 0) { w.Write(new byte[m.AI]); w.Write((byte)1); }
                    if (m.AO > 0) { w.Write(new byte[m.AO]); w.Write((byte)2); }
                    continue;
                }
                if (m.DI > 0) w.Write(BitConverter.GetBytes(DI), 0, (m.DI + 7) >> 3);
                if (m.DO > 0) w.Write(BitConverter.GetBytes(DO), 0, (m.DO + 7) >> 3);
                for (int i = 0; i < m.AI; i++) w.Write(i < AI.Length ? AI[i] : (ushort)0);
                for (int i = 0; i < m.AO; i++) w.Write(i < AO.Length ? AO[i] : (ushort)0);
                for (int i = 0; i < m.Counter; i++) w.Write(i < Counters.Length ? Counters[i] : 0u);
            }
        }

        private byte[] Build(byte type, Action<BinaryWriter> body, ushort gps, int mbNum = -1)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Global.FixHeader);
            w.Write(Version); w.Write(StationID); w.Write((byte)1); w.Write(Link); w.Write((ushort)0); w.Write(type);
            w.Write(new byte[] { 26, 12, 13, 10, 20, 30 });
            w.Write(SendTime); w.Write(HeartbeatTime); w.Write((byte)(mbNum < 0 ? Modules.Count : mbNum)); w.Write(gps); w.Write(ErrCode);
            w.Write(new byte[7]);
            body(w);
            w.Write((ushort)0);
            byte[] data = ms.ToArray();
            BitConverter.GetBytes((ushort)data.Length).CopyTo(data, 21);
            return WithCrc(data);
        }

        public static byte[] WithCrc(byte[] data)
        {
            ushort crc = CRC16.getCRC16(data, 0, data.Length - 2);
            data[data.Length - 2] = (byte)crc;
            data[data.Length - 1] = (byte)(crc >> 8);
            return data;
        }
    }
}
