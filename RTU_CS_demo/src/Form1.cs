/*
 * Windows Forms demo that drives the M2M_RTU API from button clicks, with no call order enforced
 * between the buttons. The initial button shows the API version and station count, then appends a
 * report for each station index to the information box. The local IO buttons address the station
 * typed in txtStationID with fixed Modbus ID 255 and name "Local IO". The remote buttons take the
 * Modbus ID and name from their text boxes instead. All write handlers except the counter reset
 * first read the current value, change it, then write it back and report the outcome in a
 * MessageBox.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using M2M_RTU_NET;

namespace RTU_CS_demo
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// the station total number (even if server is gone, this number is fixed, so be used for trancation for intial for-loop)
        /// </summary>
        private uint stationN;

        /// <summary>
        /// Builds every control and wires each Click handler through InitializeComponent, which
        /// must run before any handler touches a control.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// transfer byte to string
        /// </summary>
        /// <param name="bSrc">source bytes</param>
        /// <param name="n">0,1...: the order item string</param>
        /// <returns>return string</returns>
        private string GetModbus_Module_Name(byte[] bSrc, int n)
        {
            // Module names are packed back to back in fixed slots of MAX_MODBUS_MODULE_SIZE bytes,
            // so slot n starts at byte n * MAX_MODBUS_MODULE_SIZE; n = 2 reads the third slot.
            // GetString throws ArgumentOutOfRangeException if that slot runs past the end of bSrc.
            string name = System.Text.Encoding.Default.GetString(bSrc, n * M2M_RTU.MAX_MODBUS_MODULE_SIZE, M2M_RTU.MAX_MODBUS_MODULE_SIZE);
            // Slots shorter than the full size are padded with NUL characters, which Trim strips
            // from both ends.
            name = name.Trim('\0');
            return name;
        }

        /// <summary>
        /// get API version
        /// </summary>
        /// <returns>return a string</returns>
        private string getAPIVersion()
        {
            // The version is packed into the low 16 bits, high byte first; anything above bit 15
            // is ignored. For v = 0x0305, v0 = 3 and v1 = 5, formatted in hex as "3" and "05",
            // giving "V305". The X02 format keeps the low byte two digits wide.
            uint v = M2M_RTU.GetDllVersion();
            uint v0 = (v & 0xFF00) >> 8, v1 = v & 0xFF;
            string v_str = v0.ToString("X") + v1.ToString("X02");
            // GetDllDate fills a 32-byte buffer, and the unused trailing bytes are NULs that the
            // Trim below removes.
            byte[] d_s = new byte[32];
            M2M_RTU.GetDllDate(d_s);
            v_str = "V"+v_str + " " + System.Text.Encoding.Default.GetString(d_s).Trim('\0');
            return v_str;
        }

        /// <summary>
        /// initial button
        /// </summary>
        private void btn_start_Click(object sender, EventArgs e)
        {
            //  show API ver
            txtVersion.Text = getAPIVersion();

            // Fills the stationN field by reference. The loop below runs on whatever the field
            // holds after this call, whatever rtn reports, and it starts at 0, so a call that
            // leaves it untouched means no station is listed.
            int rtn = M2M_RTU.GET_Total_Station_NUM(ref stationN);
            if (rtn == M2M_RTU.NOERROR) { txtStationN.Text = stationN.ToString(); txtStatus.Text = "Initial Success"; }
            else { txtStatus.Text = "Initial Fails, Error: " + rtn.ToString(); }

            // One struct instance is passed by reference to every GET_StationID_Total_Info call in
            // the loop, so its fields hold whatever the latest call left there.
            M2M_RTU.OPC_Total_Info v_info = new M2M_RTU.OPC_Total_Info();
            txtInformation.AppendText("========\n");
            // i is a zero-based index into the station list, not a station ID; the real ID is
            // printed from uiStationID.
            for (uint i = 0; i < stationN; i++)
            {
                //get the Station_ID_num info for ST00
                rtn = M2M_RTU.GET_StationID_Total_Info(i, ref v_info);
                if (rtn == M2M_RTU.NOERROR)  //for api_version >V3.5.1_102 200803
                {
                    txtInformation.AppendText("----\n");
                    txtInformation.AppendText("Station ID = " + v_info.uiStationID.ToString() + "\n");
                    txtInformation.AppendText("  device type = " + v_info.uiModule.ToString() + "\n");
                    // The module name is decoded as UTF-16, unlike the Modbus module names, which
                    // GetModbus_Module_Name decodes with Encoding.Default.
                    string d_mn = System.Text.Encoding.Unicode.GetString(v_info.bModule_Name).Trim('\0');
                    txtInformation.AppendText("  Module Name = " + d_mn + "\n");
                    txtInformation.AppendText("  Modbus Number = " + v_info.uiModbus_Num.ToString() + "\n");
                    // uiModbus_Num bounds the slot index j, and the same j selects the matching
                    // slot in bSlave_ID, the channel-count arrays, usEnGPS and the packed name
                    // buffer.
                    for (int j = 0; j < v_info.uiModbus_Num; j++)
                    {
                        txtInformation.AppendText("\t-- Modbus(" + j.ToString() + ") --\n");
                        string mn = GetModbus_Module_Name(v_info.bModbus_Module_Name, j);
                        txtInformation.AppendText("\tName = " + mn + "\n");
                        txtInformation.AppendText("\tsID = " + v_info.bSlave_ID[j].ToString() + "\n");
                        txtInformation.AppendText("\tDI x" + v_info.bDI_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tDO x" + v_info.bDO_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tAI x" + v_info.bAI_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tAO x" + v_info.bAO_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tCount x" + v_info.bCounter_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tenGPS = " + v_info.usEnGPS[j].ToString() + "\n");
                        txtInformation.AppendText("\n");
                    }
                }
                else
                {
                    //---version not support in C#: for V3.5.1_102 200803
                    txtInformation.AppendText("----\n");
                    // The error path prints the same fields as the success path, with the error
                    // code in place of the station ID line.
                    txtInformation.AppendText("!!!! cannot get Staintion Information !!!!, Error: " + rtn.ToString() + "\n");
                    txtInformation.AppendText("  device type = " + v_info.uiModule.ToString() + "\n");
                    string d_mn = System.Text.Encoding.Unicode.GetString(v_info.bModule_Name).Trim('\0');
                    txtInformation.AppendText("  Module Name = " + d_mn + "\n");
                    txtInformation.AppendText("  Modbus Number = " + v_info.uiModbus_Num.ToString() + "\n");
                    for (int j = 0; j < v_info.uiModbus_Num; j++)
                    {
                        txtInformation.AppendText("\t-- Modbus(" + j.ToString() + ") --\n");
                        string mn = GetModbus_Module_Name(v_info.bModbus_Module_Name, j);
                        txtInformation.AppendText("\tName = " + mn + "\n");
                        txtInformation.AppendText("\tsID = " + v_info.bSlave_ID[j].ToString() + "\n");
                        txtInformation.AppendText("\tDI x" + v_info.bDI_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tDO x" + v_info.bDO_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tAI x" + v_info.bAI_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tAO x" + v_info.bAO_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tCount x" + v_info.bCounter_Num[j].ToString() + "\n");
                        txtInformation.AppendText("\tenGPS = " + v_info.usEnGPS[j].ToString() + "\n");
                        txtInformation.AppendText("\n");
                    }
                }
                // Pumps the message queue between stations so the text box repaints during a long
                // loop. It also lets other button clicks run in the middle of this handler.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// to clear the text of "Information"
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            // Clears only the information box; the local and remote IO boxes keep their text.
            txtInformation.Text = "";
        }

        /// <summary>
        /// Read Local IO (station 02, Modbus ID 255, Modbus name "Local IO")
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            //  setting Local, ID 255, station 02
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            // The stationN parsed above is a local that hides the field, and Convert.ToUInt32
            // throws if the box is not a number. Slave ID 255 with the name "Local IO" addresses
            // the station's own IO.
            byte mb_id = 255;
            string mb_name0 = "Local IO";
            // The name is passed as raw bytes in the system default encoding, with no terminating
            // zero added here.
            byte[] mb_name = Encoding.Default.GetBytes(mb_name0);

            // di receives the DI bitmask first and is later reused for the DO bitmask.
            ulong di = 0; byte di_ch0 = 0;
            uint count_ch0 = 0;
            byte do_ch0 = 0;
            string str;

            int rtn;
            //Read Local Data (02/255/Local IO)
            int timeY = 0, timeM = 0, timeD = 0, timeH = 0, timeMin = 0, timeS = 0;
            txtIOData.AppendText("----------\n");
            // The return code of GET_DateTime is not checked, and the date prints without zero
            // padding, so 9:05:03 shows as "9:5:3".
            M2M_RTU.GET_DateTime(stationN, ref timeY, ref timeM, ref timeD, ref timeH, ref timeMin, ref timeS);
            txtIOData.AppendText("---" + timeY.ToString() + "/" + timeM.ToString() + "/" + timeD.ToString() + " " + timeH.ToString() + ":" + timeMin.ToString() + ":" +timeS.ToString()+ "\n");

            // mb_id is a byte, so it is concatenated as its number, for example "255".
            txtIOData.AppendText("Station ID:" + stationN.ToString() + ", mbSlave ID:" + mb_id + ", Modbus Name=" + mb_name0 + "\n");

            // Each read below appends its value whether or not the call succeeded, adding the
            // error code only on failure.
            rtn = M2M_RTU.GET_Modbus_DI_Channel(stationN, mb_name, mb_id, 0, ref di_ch0);
            if (rtn == M2M_RTU.NOERROR) txtIOData.AppendText("DI ch0 =" + di_ch0.ToString() + "\n"); else txtIOData.AppendText("DI ch0 =" + di_ch0.ToString() +", Error=" + rtn.ToString() +  "\n");
            rtn = M2M_RTU.GET_Modbus_DI(stationN, mb_name, mb_id, ref di);
            // The binary string has no leading zeros, so a mask of 5 prints as "101".
            str = Convert.ToString((long)di, 2);
            if (rtn == M2M_RTU.NOERROR) txtIOData.AppendText("DIs =" + str + "\n"); else txtIOData.AppendText("DIs =" + str + " ,Error = " + rtn.ToString() + "\n");

            rtn = M2M_RTU.GET_Modbus_DO_Channel(stationN, mb_name, mb_id, 0, ref do_ch0);
            if (rtn == M2M_RTU.NOERROR) txtIOData.AppendText("DO ch0 =" + do_ch0.ToString() + "\n"); else txtIOData.AppendText("DO ch0 =" + do_ch0.ToString() + ", Error=" + rtn.ToString() + "\n");
            // Reuses di, overwriting the DI bitmask that has already been printed.
            rtn = M2M_RTU.GET_Modbus_DO(stationN, mb_name, mb_id, ref di);
            str = Convert.ToString((long)di, 2);
            if (rtn == M2M_RTU.NOERROR) txtIOData.AppendText("DOs =" + str + "\n"); else txtIOData.AppendText("DOs =" + str + " ,Error = " + rtn.ToString() + "\n");

            // Only counter channel 0 is read; count_ch0 is a uint.
            rtn = M2M_RTU.GET_Modbus_Counter_Channel(stationN, mb_name, mb_id, 0, ref count_ch0);
            if (rtn == M2M_RTU.NOERROR) txtIOData.AppendText("Counter ch0 =" + count_ch0.ToString() + "\n"); else txtIOData.AppendText("Counter ch0 =" + count_ch0.ToString() + ", Error=" + rtn.ToString() + "\n");

            byte tp = 0; byte rg = 0;
            ushort data = 0;
            // tp and rg receive two extra bytes from the call that are not displayed.
            rtn = M2M_RTU.GET_Modbus_AI_Channel(stationN, mb_name, mb_id, 0, ref tp, ref rg, ref data);
            if (rtn == M2M_RTU.NOERROR)
            {
                txtIOData.AppendText("AI ch0 Hex :" + data.ToString() + "\n");
                // Scales the raw value linearly from 0..4095 onto 0..20 mA. For data = 2048: 2048
                // / 4095 * 20 = 10.0024, printed with F3 as "10.002". Values above 4095 give more
                // than 20.
                double ai_4095 = (double)data / 4095.0 * 20.0;
                txtIOData.AppendText("  Hex --> mA :" + ai_4095.ToString("F3") + " mA\n");
            }
            else txtIOData.AppendText("AI ch0 Hex =" + data.ToString() + ", Error=" + rtn.ToString() + "\n");
            // Reuses tp, rg and data from the AI read, so the AO call overwrites them.
            rtn = M2M_RTU.GET_Modbus_AO_Channel(stationN, mb_name, mb_id, 0, ref tp, ref rg, ref data);
            if (rtn == M2M_RTU.NOERROR) txtIOData.AppendText("AO ch0 :" + data.ToString() + "\n"); else txtIOData.AppendText("AO ch0 =" + data.ToString() + ", Error=" + rtn.ToString() + "\n");

            //get gps background info
            byte[] gp_str = new byte[256];
            // GPS text comes back in a 256-byte buffer whose trailing NULs are trimmed before
            // display.
            rtn = M2M_RTU.GET_Modbus_GPS(stationN, mb_name, mb_id, gp_str);
            if (rtn == M2M_RTU.NOERROR)
            {
                string gps = System.Text.Encoding.Default.GetString(gp_str).Trim('\0');
                txtIOData.AppendText("GPS :\n" + gps + "\n");
            }
            else
                txtIOData.AppendText("GPS :Error = " + rtn.ToString() + "\n");

            txtIOData.AppendText("----------\n");
        }

        /// <summary>
        /// Write DO 0 at Local IO  (station 02, Modbus ID 255, Modbus name "Local IO"), the DO 0 will be from 0 to 1 and vice versa
        /// </summary>
        private void btnWriteDo_Click(object sender, EventArgs e)
        {
            //  setting Local, ID 255, station 02
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            byte mb_id = 255;
            byte[] mb_name = System.Text.Encoding.Default.GetBytes("Local IO");

            byte do_ch0 = 0;
            // Read-modify-write: if the current DO value cannot be read, the handler returns
            // without writing anything.
            int rtn = M2M_RTU.GET_Modbus_DO_Channel(stationN, mb_name, mb_id, 0, ref do_ch0);
            if (rtn != M2M_RTU.NOERROR) { MessageBox.Show("fails to read DO"); return; }
            // Any nonzero value counts as on, so 1 becomes 0 and 0 becomes 1.
            if (do_ch0 == 0) do_ch0 = 1; else do_ch0 = 0;   //inverse
            rtn=M2M_RTU.WRITE_Modbus_DO_Channel(stationN, mb_name, mb_id, 0, do_ch0);
            // A NOERROR return only confirms the write call; the message tells the user the real
            // output changes later.
            if (rtn == M2M_RTU.NOERROR) MessageBox.Show("success to write DO as " + do_ch0.ToString() + "\nthe DO status will change later, because GPRS is slow...");
            else MessageBox.Show("fails to write DO");
        }

        /// <summary>
        /// Write AO 0 at Local IO (station 02, Modbus ID 255, Modbus name "Local IO"), the AO 0 will be from 0 to 1 and vice versa
        /// </summary>
        private void btnWriteAO_Click(object sender, EventArgs e)
        {
            //  setting Local, ID 255, station 02
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            byte mb_id = 255;
            byte[] mb_name = System.Text.Encoding.Default.GetBytes("Local IO");
            ushort ao_u16=0;

            byte tp = 0; byte rg = 0;
            // Same read-then-write pattern as the DO toggle; a failed read stops before any write.
            int rtn = M2M_RTU.GET_Modbus_AO_Channel(stationN, mb_name, mb_id, 0, ref tp, ref rg, ref ao_u16);
            if (rtn != M2M_RTU.NOERROR) { MessageBox.Show("fails to read AO_0"); return; }
            // Toggles between raw values 0 and 1 only: any nonzero value, such as 1000, becomes 0.
            if (ao_u16 == 0) ao_u16 = 1; else ao_u16 = 0;   
            rtn = M2M_RTU.WRITE_Modbus_AO_Channel(stationN, mb_name, mb_id, 0, ao_u16);
            if (rtn == M2M_RTU.NOERROR) MessageBox.Show("success to write AO_0 as " + ao_u16.ToString() + "\nthe AO status will change later, because GPRS is slow...");
            else MessageBox.Show("fails to write AO_0");
        }

        ///*********************
        // (3) Remote IO (Modbus device)
        ///*********************

        /// <summary>
        /// Read Modbus Remote IO (station 02, Modbus Name= "MB_33", Modbus ID=33)
        /// </summary>
        private void btnReadRemote_Click(object sender, EventArgs e)
        {
            //  setting station 02, ID 33, and name  "MB_33"
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            // Convert.ToByte throws a FormatException for text that is not a number and an
            // OverflowException for values above 255, and neither is caught here.
            byte mb_id = Convert.ToByte(txtMbID.Text);
            string mb_name0 = txtMbName.Text;
            // Unlike the local handlers, the Modbus name comes from txtMbName, encoded with the
            // system default encoding.
            byte[] mb_name = System.Text.Encoding.Default.GetBytes(mb_name0);

            ulong di = 0; byte di_ch0 = 0;
            uint count_ch0 = 0;
            byte do_ch0 = 0;
            string str;

            int rtn;
            int timeY = 0, timeM = 0, timeD = 0, timeH = 0, timeMin = 0, timeS = 0;
            txtRemoteIOData.AppendText("----------\n");
            M2M_RTU.GET_DateTime(stationN, ref timeY, ref timeM, ref timeD, ref timeH, ref timeMin, ref timeS);
            txtRemoteIOData.AppendText("---" + timeY.ToString() + "/" + timeM.ToString() + "/" + timeD.ToString() + " " + timeH.ToString() + ":" + timeMin.ToString() + ":" + timeS.ToString() + "\n");

            // The remote read runs the same sequence as the local read, except that it does not
            // query GPS.
            txtRemoteIOData.AppendText("Station ID:" + stationN.ToString() + ", mbSlave ID:" + mb_id + ", Modbus Name=" + mb_name0 + "\n");

            rtn = M2M_RTU.GET_Modbus_DI_Channel(stationN, mb_name, mb_id, 0, ref di_ch0);
            if (rtn == M2M_RTU.NOERROR) txtRemoteIOData.AppendText("DI ch0 =" + di_ch0.ToString() + "\n"); else txtRemoteIOData.AppendText("DI ch0 =" + di_ch0.ToString() + ", Error=" + rtn.ToString() + "\n");
            rtn = M2M_RTU.GET_Modbus_DI(stationN, mb_name, mb_id, ref di);
            // Convert.ToString with base 2 drops leading zeros, so a mask of 6 prints as "110".
            str = Convert.ToString((long)di, 2);
            if (rtn == M2M_RTU.NOERROR) txtRemoteIOData.AppendText("DIs =" + str + "\n"); else txtRemoteIOData.AppendText("DIs =" + str + " ,Error = " + rtn.ToString() + "\n");

            rtn = M2M_RTU.GET_Modbus_DO_Channel(stationN, mb_name, mb_id, 0, ref do_ch0);
            if (rtn == M2M_RTU.NOERROR) txtRemoteIOData.AppendText("DO ch0 =" + do_ch0.ToString() + "\n"); else txtRemoteIOData.AppendText("DO ch0 =" + do_ch0.ToString() + ", Error=" + rtn.ToString() + "\n");
            // di is reused here, so the DO mask overwrites the DI mask printed above.
            rtn = M2M_RTU.GET_Modbus_DO(stationN, mb_name, mb_id, ref di);
            str = Convert.ToString((long)di, 2);
            if (rtn == M2M_RTU.NOERROR) txtRemoteIOData.AppendText("DOs =" + str + "\n"); else txtRemoteIOData.AppendText("DOs =" + str + " ,Error = " + rtn.ToString() + "\n");

            rtn = M2M_RTU.GET_Modbus_Counter_Channel(stationN, mb_name, mb_id, 0, ref count_ch0);
            if (rtn == M2M_RTU.NOERROR) txtRemoteIOData.AppendText("Counter ch0 =" + count_ch0.ToString() + "\n"); else txtRemoteIOData.AppendText("Counter ch0 =" + count_ch0.ToString() + ", Error=" + rtn.ToString() + "\n");

            byte tp = 0; byte rg = 0;
            ushort data = 0;
            rtn = M2M_RTU.GET_Modbus_AI_Channel(stationN, mb_name, mb_id, 0, ref tp, ref rg, ref data);
            if (rtn == M2M_RTU.NOERROR)
            {
                txtRemoteIOData.AppendText("AI ch0 Hex :" + data.ToString() + "\n");
                // Uses the same 0..4095 to 0..20 mA scaling as the local read.
                double ai_4095 = (double)data / 4095.0 * 20.0;
                txtRemoteIOData.AppendText("  Hex --> mA :" + ai_4095.ToString("F3") + " mA\n");
            }
            else txtRemoteIOData.AppendText("AI ch0 Hex =" + data.ToString() + ", Error=" + rtn.ToString() + "\n");
            rtn = M2M_RTU.GET_Modbus_AO_Channel(stationN, mb_name, mb_id, 0, ref tp, ref rg, ref data);
            if (rtn == M2M_RTU.NOERROR) txtRemoteIOData.AppendText("AO ch0 :" + data.ToString() + "\n"); else txtRemoteIOData.AppendText("AO ch0 =" + data.ToString() + ", Error=" + rtn.ToString() + "\n");

            txtRemoteIOData.AppendText("----------\n");
        }

        /// <summary>
        /// Write Remote Do 0 at station 02, Modbus ID 33, and M56 thats name is "MB_33", the DO 0 will be from 0 to 1 and vice versa
        /// </summary>
        private void btnWriteDoRemote_Click(object sender, EventArgs e)
        {
            //  setting station 02, ID 33, and name  "MB_33"
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            byte mb_id = Convert.ToByte(txtMbID.Text);
            string mb_name0 = txtMbName.Text;
            byte[] mb_name = System.Text.Encoding.Default.GetBytes(mb_name0);

            byte do_ch0 = 0;
            // The DO is toggled only after a successful read, so a read failure leaves the output
            // untouched.
            int rtn = M2M_RTU.GET_Modbus_DO_Channel(stationN, mb_name, mb_id, 0, ref do_ch0);
            if (rtn != M2M_RTU.NOERROR) { MessageBox.Show("fails to read DO"); return; }
            if (do_ch0 == 0) do_ch0 = 1; else do_ch0 = 0;   //inverse
            rtn = M2M_RTU.WRITE_Modbus_DO_Channel(stationN, mb_name, mb_id, 0, do_ch0);
            if (rtn == M2M_RTU.NOERROR) MessageBox.Show("success to write DO as " + do_ch0.ToString() + "\nthe DO status will change later, because GPRS is slow...");
            else MessageBox.Show("fails to write DO");

        }

        /// <summary>
        /// Write Remote Do 0~6 at station 02, Modbus ID 33, and M56 thats name is "MB_33", the value will be add by 1
        /// </summary>
        private void btnWriteDosRemote_Click(object sender, EventArgs e)
        {
            //  setting station 02, ID 33, and name  "MB_33"
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            byte mb_id = Convert.ToByte(txtMbID.Text);
            string mb_name0 = txtMbName.Text;
            byte[] mb_name = System.Text.Encoding.Default.GetBytes(mb_name0);

            //get DOs from 0 ~ 6
            ulong do_data=0;
            // Reads every DO of the module as one bitmask, bit n holding DO n.
            int rtn = M2M_RTU.GET_Modbus_DO(stationN, mb_name, mb_id,ref do_data);
            if (rtn != M2M_RTU.NOERROR) { MessageBox.Show("fails to read DO"); return; }
            // Increments the mask as a binary number, so carries ripple across channels: 3 (0b011)
            // becomes 4 (0b100), clearing DO0 and DO1 and setting DO2.
            do_data++;
            rtn = M2M_RTU.WRITE_Modbus_DO(stationN, mb_name, mb_id, do_data);
            if (rtn == M2M_RTU.NOERROR) MessageBox.Show("success to write DO as " + do_data.ToString() + "\nthe DO status will change later, because GPRS is slow...");
            else MessageBox.Show("fails to write DO");

        }

        /// <summary>
        /// Write Remote AO 0 at station 02, Modbus ID 33, and M56 thats name is "MB_33", the AO 0 will be add by 1
        /// </summary>
        private void btnWriteAoRemote_Click(object sender, EventArgs e)
        {
            //  setting station 02, ID 33, and name  "MB_33"
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            byte mb_id = Convert.ToByte(txtMbID.Text);
            string mb_name0 = txtMbName.Text;
            byte[] mb_name = System.Text.Encoding.Default.GetBytes(mb_name0);
            ushort ao_u16 = 0;

            byte tp = 0, rg = 0;
            // The AO channel is written only after a successful read of its current value.
            int rtn = M2M_RTU.GET_Modbus_AO_Channel(stationN, mb_name, mb_id, 0, ref tp, ref rg, ref ao_u16);
            if (rtn != M2M_RTU.NOERROR) { MessageBox.Show("fails to read AO_0"); return; }
            // In C#'s default unchecked context, 65535 wraps to 0 on increment.
            ao_u16++;
            rtn = M2M_RTU.WRITE_Modbus_AO_Channel(stationN, mb_name, mb_id, 0, ao_u16);
            if (rtn == M2M_RTU.NOERROR) MessageBox.Show("success to write AO_0 as " + ao_u16.ToString() + "\nthe AO status will change later, because GPRS is slow...");
            else MessageBox.Show("fails to write AO_0");
        }

        /// <summary>
        /// Write Remote Counter 0 = 0 at station 02, Modbus ID 33, and M56 thats name is "MB_33", the counter 0 will be 0 firstly
        /// </summary>
        private void btnWriteCounterRemote_Click(object sender, EventArgs e)
        {
            //  setting station 02, ID 33, and name  "MB_33"
            uint stationN = Convert.ToUInt32(txtStationID.Text);
            byte mb_id = Convert.ToByte(txtMbID.Text);
            string mb_name0 = txtMbName.Text;
            byte[] mb_name = System.Text.Encoding.Default.GetBytes(mb_name0);

            // Unlike the other write handlers, this resets counter channel 0 directly without
            // reading it first.
            int rtn = M2M_RTU.WRITE_Modbus_CountZero_Channel(stationN, mb_name, mb_id, 0);
            if (rtn == M2M_RTU.NOERROR) MessageBox.Show("success to write Counter_0 as 0\n change later, because GPRS is slow...");
            else MessageBox.Show("fails to write Counter_0");
        }

        /// <summary>
        /// read RTU soft WDT
        /// </summary>
        private void btnWDT_Click(object sender, EventArgs e)
        {
            // The returned value is printed as is; no error code is checked.
            int wdt=M2M_RTU.Get_RTUWDT();
            txtInformation.AppendText("----\n");
            txtInformation.AppendText("Soft WDT Value = " + wdt.ToString() + "\n");
            txtInformation.AppendText("----\n");
        }

        /// <summary>
        /// Run RTU by M2M_TPAD API.  if RTU has been run, this function will show close RTU window
        /// </summary>
        private void btnRunRTU_Click(object sender, EventArgs e)
        {
            
            // The return value is discarded, so the form shows nothing whether the call works or
            // fails.
            M2M_RTU.RTU_WakeUpAP(0);        //timeout number

        }

        /// <summary>
        /// Close RTU by M2M_TPAD API.  if RTU has been run and running, this function will close RTU window to exit RTU
        /// </summary>
        private void btnCloseRTU_Click(object sender, EventArgs e)
        {

            // As with the run button, the return value is discarded and no status is shown.
            M2M_RTU.RTU_CloseAP();

        }
    }
}
