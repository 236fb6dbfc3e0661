using System.IO;
using Ini;

namespace DTU_Center
{
    /// <summary>
    /// Reads and writes an INI file in the working folder through the RESTful service's IniFile,
    /// so the center and the service share rtu_ekit_configure.ini.
    /// </summary>
    public class IniManager
    {
        private IniFile ini;

        public IniManager(string strFileName)
        {
            ini = new IniFile(Directory.GetCurrentDirectory() + strFileName);
        }

        public string ReadIniFile(string strSection, string strKey, string strDefault)
        {
            string strValue = ini.IniReadValue(strSection, strKey);
            return strValue == "" ? strDefault : strValue;
        }

        public void WriteIniFile(string strSection, string strKey, string strValue)
        {
            ini.IniWriteValue(strSection, strKey, strValue);
        }
    }
}
