/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV that are both derived from a
 * password. The public string methods turn the text into bytes: Encrypt encodes it as UTF-16 and
 * Decrypt decodes it from Base64. Each then derives 32 key bytes and then 16 IV bytes from one
 * PasswordDeriveBytes instance with a fixed ASCII salt. The private byte-array helpers take those
 * and write the data through a CryptoStream into memory. Decrypt only recovers text made by
 * Encrypt with the same password, because both sides must derive the key and IV the same way and
 * in the same order.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace RTU_EKit_MB_Restful_Service
{
    class EnDecrypt
    {
        #region Encryp function
        /// <summary>  
        /// 加密数据  
        /// </summary>  
        /// <param name="clearText">被加密的数据</param>  
        /// <returns></returns>  
        private static Byte[] Encrypt(Byte[] clearText, Byte[] Key, Byte[] IV)
        {
            MemoryStream ms = new System.IO.MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Closing the CryptoStream flushes the final padded block into the MemoryStream, so
            // ms.ToArray must come after this call or the last block is missing.
            cs.Close();
            Byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        /// <summary>  
        /// 加密方法  
        /// </summary> 
        /// <param name="clearText">被加密的明文</param>
        /// <param name="Password">密码</param>  
        /// <returns>密文</returns>  
        public static string Encrypt(string clearText, string Password)
        {
            try
            {
                Byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
                // GetBytes is called twice on the same instance, so the IV is taken from the bytes
                // that follow the key; swapping the two calls would change both values.
                Byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                return Convert.ToBase64String(encryptedData);
            }
            catch (Exception)
            {
                // Any failure returns this fixed message instead of throwing, so the caller always
                // receives a string.
                return "The ServiceKey String Encrypt Error!!";
            }
        }


        #endregion

        #region Descryp function
        /// <summary>  
        /// 解密数据  
        /// </summary>  
        /// <param name="cipherData">被解密的数据</param>    
        /// <param name="Key">密钥（32位）</param>    
        /// <param name="IV">向量（16位）</param>    
        /// <returns></returns>  
        private static Byte[] Decrypt(Byte[] cipherData, Byte[] Key, Byte[] IV)
        {
            MemoryStream ms = new System.IO.MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            Byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }
        /// <summary>  
        /// 解密  
        /// </summary> 
        /// <param name="cipherText">被解密的密文</param>
        /// <param name="Password">密码</param>  
        /// <returns>明文</returns>  
        public static string Decrypt(string cipherText, string Password)
        {
            try
            {
                // Input that is not valid Base64 throws here, and a padding failure in Decrypt
                // also throws; both end in the catch below.
                Byte[] cipherBytes = Convert.FromBase64String(cipherText);
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
                Byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                // Unicode decoding matches the UTF-16 bytes that Encrypt produced from the clear
                // text.
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            catch (Exception)
            {
                return "The ServiceKey String Decrypt Error!!";
            }
        }
        #endregion Descryp function
    }
}
