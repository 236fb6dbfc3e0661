/*
 * Wraps calls into a native USB key library for setting and reading a license, running and
 * stopping a native worker thread, and reading firmware and serial info. Each public method sends
 * a fixed four-byte selector to one native entry point. A call succeeds only when the native
 * return equals gRetOKCode[0] and the four reply bytes match a fixed pattern for that call. A
 * wrong pattern gives USBHK_KPFUNCACK_ERR, and any other native return is passed back unchanged.
 * KPGetLic first runs a challenge-response check against the key and reads the license only if it
 * passes.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;


namespace UPLIB
{
    /// <summary>
    /// Holds no state besides gRetOKCode; every method allocates its own selector and reply buffers
    /// on each call.
    /// </summary>
    public class UP_SDK
	{
		/// <summary>
		/// Result codes; apart from 0 and raw native codes, the methods here return only
		/// USBHK_KPFUNCACK_ERR and USBKP_LIBSOFTKEY_ERR themselves.
		/// </summary>
		private const UInt16 USBHK_NO_ERR = 0;          //no error
		private const UInt16 USBHK_OPEN_ERR = 1;        //open USBKey error
		private const UInt16 USBHK_NOT_OPEN = 2;        //USB key not open
		private const UInt16 USBHK_NOT_FOUND = 3;       //USB key not found
		private const UInt16 USBHK_WR_ERR = 4;          //Read or write operation error
		private const UInt16 USBHK_RD_ERR = 5;          //Read operation error
		private const UInt16 USBHK_MATCH_ERR = 6;       //Data match error
		private const UInt16 USBHK_HW_ERR = 7;          //Firmware error
		private const UInt16 USBHK_HWACC_ERR = 8;       //Firmware not support now
		private const UInt16 USBHK_NOPRIO_ERR = 9;      //No privilege
		private const UInt16 USBHK_SC_ERR = 10;         //Data register error
		private const UInt16 USBHK_SK_ERR = 11;         //Softkey error
		private const UInt16 USBHK_CHKID_ERR = 12;      //Check ID error
		private const UInt16 USBHK_CMD_ERR = 13;        //Command error
		private const UInt16 USBHK_AUTH_ERR = 14;       //Authority code error
		private const UInt16 USBHK_SWPROTCODE_ERR = 15; //Software protection code error
		private const UInt16 USBHK_NOHWREG_ERR = 16;    //Firmware not register
		private const UInt16 USBHK_NOHWLIC_ERR = 17;    //No license
		private const UInt16 USBHK_PID_ERR = 18;        //Product ID unmatch
		private const UInt16 USBHK_LICGENCNT_ERR = 19;  //License generate overflow
		private const UInt16 USBHK_LICGENSC_ERR = 20;   //License generate error
		private const UInt16 USBHK_FILE_NOT_FOUND = 21; //file not found
		private const UInt16 USBHK_UDACCCODE_ERR = 22;  //ud operate code error
		private const UInt16 USBHK_UDLOCK_ERR = 23;     //ud device is locked
		private const UInt16 USBHK_THRUNARDY_ERR = 24;  //working thread has been running already
		private const UInt16 USBHK_THRUNPARAM_ERR = 25; //thread working parameters have not been configured
		private const UInt16 USBHK_THRUNFAIL_ERR = 26;  //work thread start fail
		private const UInt16 USBHK_THSTOPARDY_ERR = 27; //working thread has been stopped already
		private const UInt16 USBHK_KPFUNCACC_ERR = 28;  //device not support keeplic
		private const UInt16 USBHK_KPFUNCACK_ERR = 29;  //acknowledge error about keeplic function
		private const UInt16 USBKP_LIBSOFTKEY_ERR = 30;  //softkey error 

		/// <summary>
		/// The methods below call each entry point with a four-byte selector as Par1 and a
		/// four-byte reply buffer as Par2.
		/// </summary>
		[DllImport("TestUP.dll")]
        public static extern int UserFunc30([In, Out]byte[] Par1, [In, Out]byte[] Par2, UInt16 Par3, UInt32 Par4);
        [DllImport("TestUP.dll")]
        public static extern int UserFunc43([In, Out]byte[] Par1, [In, Out]byte[] Par2);


        [DllImport("TestUP.dll")]
        public static extern int UserFunc13([In, Out]byte[] Par1, [In, Out]byte[] Par2, [In, Out]char[] Par3, [In, Out]char[] Par4);
        [DllImport("TestUP.dll")]
        public static extern int UserFunc25([In, Out]byte[] Par1, [In, Out]byte[] Par2, [In, Out]char[] Par3, [In, Out]byte[] Par4);
        [DllImport("TestUP.dll")]
        public static extern int UserFunc15([In, Out]byte[] Par1, [In, Out]byte[] Par2, [In, Out]byte[] Par3, [In, Out]byte[] Par4, [In, Out]UInt16[] Par5);
        [DllImport("TestUP.dll")]
        public static extern int UserFunc03([In, Out]byte[] Par1, [In, Out]byte[] Par2, [In, Out]char[] Par3, [In, Out]char[] Par4);

		/// <summary>
		/// Its first element is the success value that each native return is compared against. It
		/// is also passed to UserFunc15 as an in/out buffer, so the check after that call uses
		/// whatever the array holds once the call returns.
		/// </summary>
		private UInt16[] gRetOKCode = new UInt16[1];
		/// <summary>
		/// Computes the answer the key should give for a challenge. For each of the first 8 input
		/// bytes except index 4, the byte is looked up twice in usersoftinfo and stored at the
		/// mirrored position 7 - i, so DataIn[0] lands in DataOut[7]. Output index 4 is then set to
		/// 0xED, overwriting what the i = 3 step wrote there. Output index 3 is never written and
		/// keeps its prior value. Always returns 0.
		/// </summary>
		private int RetSK(byte[] DataIn, byte[] DataOut)
		{
			uint i;
			uint i1;
			// placeholder: 256-byte softkey substitution table supplied with the key
			byte[] usersoftinfo = new byte[256];
			for (i = 0; i < 8; i++) 
			{
				if (i == 4)
				{
					DataOut[i] = 0xED;
				}
				else
				{
					// Byte values keep both lookups inside the 256-entry table.
					i1 = DataIn[i];
					i1 = usersoftinfo[i1];
					DataOut[8 - 1 - i] = usersoftinfo[i1];
				}

			}
			return 0;
		}
		/// <summary>
		/// Returns 1 at the first mismatch in the first 8 bytes and 0 when all 8 match; bytes past
		/// index 7 are ignored.
		/// </summary>
		private int ChkSK(byte[] DataIn, byte[] DataOut)
		{
			uint i;
			for (i = 0; i < 8; i++)
			{
				if (DataIn[i] != DataOut[i])
					return 1;
			}
			return 0;
		}
		
		/// <summary>
		/// Reads license info for SiteCode through UserFunc25; in this class it is reached only
		/// from KPGetLic, after ChkSKeyLic has returned 0.
		/// </summary>
		int GetLic(Char[] SiteCode, byte[] LicInfo)
		{
			int ret = 0;
			byte[] SetHwID = new byte[4];
			SetHwID[3] = 0xED;
			SetHwID[2] = 0x35;
			SetHwID[1] = 0x77;
			SetHwID[0] = 0x04;
			byte[] pOutData= new byte[4]; ;
			ret = UserFunc25(SetHwID, pOutData, SiteCode, LicInfo);
			if (ret == gRetOKCode[0])
			{			
				if((pOutData[3]==0x85)&&(pOutData[2]==0xB0)&&(pOutData[1]==0x0e)&&(pOutData[0]==0x17))
				{
					ret=0;
				}
				else
				{
					ret=USBHK_KPFUNCACK_ERR;
				}		
			}
			return ret;
		}

       /// <summary>
       /// Fills an 8-byte random challenge and computes the expected answer locally with RetSK. It
       /// then sends the challenge through UserFunc15 and compares the key's answer in eInData with
       /// the local one. Returns 0 on a match, USBKP_LIBSOFTKEY_ERR on a mismatch, and
       /// USBHK_KPFUNCACK_ERR on a wrong reply pattern.
       /// </summary>
       int  ChkSKeyLic()
        {
			int ret=0;
			int ret2 = 0;
			byte[] SetHwID =new byte[4];
			SetHwID[3]=0xED;
			SetHwID[2]=0x06;
			SetHwID[1]=0x35;
			SetHwID[0]=0x77;
			byte[] pOutData= new byte[4];
			byte[] pInData = new byte[32];
			byte[] eInData = new byte[32];
			byte[] TempData = new byte[32];
			byte[] rndBytes = new byte[8];
			using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
			{
				rd.GetBytes(rndBytes);
			}
			ret = 0;
			for (ret2 = 0; ret2 < 8; ret2++)
			{
				// Maps each random byte into 10..20; for example, 255 % 11 = 2 gives 12. Only the
				// first 8 of the 32 bytes are set, and the rest stay zero.
				pInData[ret2] = (byte)(10 + rndBytes[ret2] % 11);
			}
			// The expected answer must come from the same pInData that is sent to the key, so this
			// runs before the native call.
			RetSK(pInData, TempData);
			ret = UserFunc15(SetHwID, pOutData, pInData, eInData, gRetOKCode);
			if (ret == gRetOKCode[0])
		    {
			    if((pOutData[3]==0xD8)&&(pOutData[2]==0xAB)&&(pOutData[1]==0x14)&&(pOutData[0]==0xE4))
			    {
				    ret2=ChkSK(TempData,eInData);
				    if (ret2 == 0)
				    {
						ret=0;
				    }
				    else
				    {
						 ret=USBKP_LIBSOFTKEY_ERR;
				    }
					
			    }
			    else
			    {
				    ret=USBHK_KPFUNCACK_ERR;
			    }
				
		    }
		    return ret;
        }
	
        /// <summary>
        /// Forwards KPDevID and KPTHChkTime unchanged to UserFunc30.
        /// </summary>
        public int KPStart(UInt16 KPDevID,  UInt32 KPTHChkTime)
        {
			int ret=0;
			byte[] SetHwID = new byte[4];
			SetHwID[3]=0x01;
			SetHwID[2]=0xED;
			SetHwID[1]=0x35;
			SetHwID[0]=0x77;
			byte[] pOutData = new byte[4];
			ret = UserFunc30(SetHwID, pOutData, KPDevID, KPTHChkTime);
			if (ret == gRetOKCode[0])
			{			
				if((pOutData[3]==0xCC)&&(pOutData[2]==0x7A)&&(pOutData[1]==0x63)&&(pOutData[0]==0x21))
				{
					ret=0;
				}
				else
				{
					ret=USBHK_KPFUNCACK_ERR;
				}		
			}
			return ret;
		}

        /// <summary>
        /// Calls UserFunc43 with only the selector and reply buffer.
        /// </summary>
        public int KPStop()
        {
			int ret;
			byte[] SetHwID = new byte[4];
			SetHwID[3]=0xED;
			SetHwID[2]=0x02;
			SetHwID[1]=0x35;
			SetHwID[0]=0x77;
			byte[] pOutData = new byte[4];
			ret = UserFunc43(SetHwID, pOutData);
			if (ret == gRetOKCode[0])
			{			
				if((pOutData[3]==0xAB)&&(pOutData[2]==0x14)&&(pOutData[1]==0xE4)&&(pOutData[0]==0xB8))
				{
					ret=0;
				}
				else
				{
					ret=USBHK_KPFUNCACK_ERR;
				}		
			}
			return ret;        }

        /// <summary>
        /// Passes both char arrays straight to UserFunc13 without any length checks, so the caller
        /// sizes them.
        /// </summary>
        public int KPSetLic(Char[] KPSiteCode, Char[] KPSiteKey)
        {
			int ret = 0;
			byte[] SetHwID = new byte[4];
			SetHwID[3]= 0xED;
			SetHwID[2]=0x35;
			SetHwID[1]=0x03;
			SetHwID[0]=0x77;
			byte[] pOutData = new byte[4];
			ret = UserFunc13(SetHwID, pOutData, KPSiteCode, KPSiteKey);
			if (ret == gRetOKCode[0])
			{		
				if((pOutData[3]==0xa0)&&(pOutData[2]==0x0c)&&(pOutData[1]==0xd2)&&(pOutData[0]==0x08))
				{
					ret=0;
				}	
				else
				{
					ret=USBHK_KPFUNCACK_ERR;
				}		
			}
			return ret;
        }

        /// <summary>
        /// Order matters here: if ChkSKeyLic fails, its code is returned and UserFunc25 is never
        /// called.
        /// </summary>
        public int KPGetLic(Char[] KPSiteCode, byte[] KPLicInfo)
        {
			int ret;
			ret = ChkSKeyLic();
			if (ret==0)
			    ret=GetLic(KPSiteCode,KPLicInfo);
			return ret;
        }

        /// <summary>
        /// KPFWVer and KPHWSN are in/out buffers for UserFunc03, so they must be large enough for
        /// what the native call writes.
        /// </summary>
        public int KPGetHWInfo(Char[] KPFWVer, Char[] KPHWSN)
        {
			int ret = 0;
			byte[] SetHwID = new byte[4];
			SetHwID[3]= 0xED;
			SetHwID[2]=0x35;
			SetHwID[1]=0x07;
			SetHwID[0]=0x77;
			byte[] pOutData = new byte[4];
			ret = UserFunc03(SetHwID, pOutData, KPFWVer, KPHWSN);
			if (ret == gRetOKCode[0])
			{		
				if((pOutData[3]==0x17)&&(pOutData[2]==0x49)&&(pOutData[1]==0xd0)&&(pOutData[0]==0xd1))
				{
					ret=0;
				}	
				else
				{
					ret=USBHK_KPFUNCACK_ERR;
				}		
			}
			return ret;
        }
    }
}
