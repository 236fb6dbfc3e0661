using System;
using System.IO;
using System.Text;
using DTU_Center;

namespace RTU.Tests
{
    /// <summary>
    /// Puts stations into the event table through the center's side (vc2net), as the RTU Center
    /// does.
    /// </summary>
    public static class EventTable
    {
        public struct Module
        {
            public byte Slave, DI, DO, AI, AO, Counter;
            public string Name;
            public ushort Gps;
        }

        public static Module M(byte slave, string name, byte count, ushort gps = 0)
        {
            return new Module { Slave = slave, Name = name, DI = count, DO = count, AI = count, AO = count, Counter = count, Gps = gps };
        }

        public static void Stations(uint count)
        {
            TestEnv.Init();
            vc2net.SET_Total_Station_NUM(count);
        }

        public static void Station(uint index, uint id, bool connected, params Module[] modules)
        {
            byte[] slave = new byte[11], di = new byte[11], dout = new byte[11], ai = new byte[11], ao = new byte[11], cnt = new byte[11];
            ushort[] option = new ushort[11];
            byte[,] names = new byte[11, 24];
            for (int j = 0; j < modules.Length; j++)
            {
                slave[j] = modules[j].Slave; di[j] = modules[j].DI; dout[j] = modules[j].DO; ai[j] = modules[j].AI; ao[j] = modules[j].AO;
                cnt[j] = modules[j].Counter; option[j] = modules[j].Gps;
                byte[] n = Encoding.Default.GetBytes(modules[j].Name);
                for (int k = 0; k < n.Length; k++)
                    names[j, k] = n[k];
            }
            byte[] alias = Encoding.Unicode.GetBytes("ST" + id);
            vc2net._SET_StationID_Total_Info(index, id, (uint)modules.Length, 1, alias, (uint)alias.Length / 2, slave, dout, di, ao, ai, cnt,
                option, names, new byte[11, 32], new byte[11, 32], new byte[11], new byte[11]);
            vc2net.Set_ConStatus(id, connected ? 1 : 0);
        }

        public static byte[] Name(string name)
        {
            byte[] b = new byte[20];
            Encoding.Default.GetBytes(name).CopyTo(b, 0);
            return b;
        }

        public static void Values(uint id, Module m, uint di, uint dout, ushort[] ai, ushort[] ao, uint[] counters, byte valid = 1)
        {
            byte[] name = Name(m.Name);
            vc2net._SET_Modbus_DI(id, name, m.Slave, valid, BitConverter.GetBytes(di));
            vc2net._SET_Modbus_DO(id, name, m.Slave, valid, BitConverter.GetBytes(dout));
            byte[] aiData = new byte[64], aoData = new byte[64], cntData = new byte[128];
            for (int i = 0; i < ai.Length; i++) BitConverter.GetBytes(ai[i]).CopyTo(aiData, i * 2);
            for (int i = 0; i < ao.Length; i++) BitConverter.GetBytes(ao[i]).CopyTo(aoData, i * 2);
            for (int i = 0; i < counters.Length; i++) BitConverter.GetBytes(counters[i]).CopyTo(cntData, i * 4);
            vc2net._SET_Modbus_AI(id, name, m.Slave, valid, aiData);
            vc2net._SET_Modbus_AO(id, name, m.Slave, valid, aoData);
            vc2net._SET_Modbus_Counter(id, name, m.Slave, valid, cntData);
        }

        /// <summary>Makes the table look as if no center had set it up, until the returned action runs.</summary>
        public static Action WithoutCenter()
        {
            byte[] pid = new byte[4];
            using (FileStream fs = new FileStream(TestEnv.TablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                fs.Read(pid, 0, 4);
                fs.Position = 0;
                fs.Write(new byte[4], 0, 4);
            }
            return () =>
            {
                using (FileStream fs = new FileStream(TestEnv.TablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    fs.Write(pid, 0, 4);
            };
        }
    }
}
