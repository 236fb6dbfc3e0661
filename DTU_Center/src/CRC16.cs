using System;

namespace DTU_Center
{
    /// <summary>
    /// CRC-16/MODBUS (polynomial 0xA001 reflected, initial value 0xFFFF); packets store it low
    /// byte first.
    /// </summary>
    public class CRC16
    {
        public static ushort getCRC16(byte[] bData, int iStart, int iLength)
        {
            ushort usCRC = 0xFFFF;
            for (int i = iStart; i < iStart + iLength; i++)
            {
                usCRC ^= bData[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((usCRC & 1) != 0)
                        usCRC = (ushort)((usCRC >> 1) ^ 0xA001);
                    else
                        usCRC >>= 1;
                }
            }
            return usCRC;
        }
    }
}
