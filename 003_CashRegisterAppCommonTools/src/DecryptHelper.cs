/*
 * Groups string hashing, TripleDES encryption, an RSA-SHA1 signature and hex conversion helpers.
 * Encrypt and Decrypt dispatch on SymmProvEnum to the static routines below. The RSA path reads a
 * text key file through ReadKeySuper and ConvertFromKey into RSAParameters before signing. The
 * TripleDES routines share one setup (ASCII key bytes, ECB mode, zero padding) and exchange
 * ciphertext as uppercase hex, so TripleDESDecrypt reverses TripleDESEncrypt only with the same
 * key. The TripleDES string routines and DecryptRSA report failure through the returned string
 * instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace CashRegisterApp.Common.Tools
{

    public class DecryptHelper
    {
        /// <summary>
        /// The key argument means something different in each case: a key file path for RSA, the
        /// cipher key for TripleDES, and nothing at all for MD5.
        /// </summary>
        public static string Encrypt(string source, string key, SymmProvEnum type)
        {
            string encryptedRslt;
            // DES and SHA256 have no case here, so they reach the default branch and throw.
            switch (type)
            {
                case SymmProvEnum.RSA:
                    encryptedRslt = DecryptRSA(source, key);
                    break;
                case SymmProvEnum.MD5:
                    encryptedRslt = DecryptMD5(source);
                    break;
                case SymmProvEnum.TripleDES:
                    encryptedRslt = TripleDESEncrypt(source, key);
                    break;
                default:
                    throw new Exception("找不到指定的解密函数！");
            }

            return encryptedRslt;
        }

        /// <summary>
        /// Only TripleDES can be reversed. Every other type throws, including MD5 and RSA, whose
        /// outputs are a hash and a signature.
        /// </summary>
        public static string Decrypt(string source, string key, SymmProvEnum type)
        {
            if (type == SymmProvEnum.TripleDES)
            {
                string encryptedRslt = TripleDESDecrypt(source, key);

                return encryptedRslt;
            }
            else
            {
                throw new Exception("找不到指定的解密函数！");
            }
        }

        /// <summary>
        /// Tripledes Encrypt
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string TripleDESEncrypt(string pToEncrypt, string sKey)
        {
            try
            {
                StringBuilder result = new StringBuilder();
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                // TripleDES accepts 16- or 24-byte keys, so sKey must be 16 or 24 ASCII
                // characters. Any other length makes this setter throw, and the catch turns that
                // into the returned failure text.
                des.Key = Encoding.ASCII.GetBytes(sKey);
                des.Mode = CipherMode.ECB;
                // Zero padding fills the last block out to 8 bytes. For example, 5 input bytes
                // become 8 and 10 become 16. The padding is indistinguishable from trailing zero
                // data, which is why TripleDESDecrypt strips NULs.
                des.Padding = PaddingMode.Zeros;
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(memoryStream, des.CreateEncryptor(), CryptoStreamMode.Write);
                // Encoding.Default is used here and in TripleDESDecrypt, so non-ASCII text
                // round-trips only where both sides share that encoding.
                Byte[] toEncryptArray = Encoding.Default.GetBytes(pToEncrypt);
                cStream.Write(toEncryptArray, 0, toEncryptArray.Length);
                cStream.FlushFinalBlock();
                byte[] ret = memoryStream.ToArray();

                foreach (byte b in ret)
                {
                    // Each byte becomes two uppercase hex digits, so 8 ciphertext bytes give 16
                    // characters.
                    result.AppendFormat("{0:X2}", b);
                }
                return result.ToString();
            }
            catch (Exception e)
            {
                // Failures are not thrown. The result is the failure prefix followed by the
                // exception text, so callers must check for that prefix, because it is not hex.
                return "加密失败:" + e.ToString();
            }
        }

        /// <summary>
        /// Tripledes Encrypt
        /// </summary>
        /// <param name="inputByteArray"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string TripleDESEncrypt(byte[] inputByteArray, string sKey)
        {
            // Same setup as the string overload, but the given bytes are encrypted directly, with
            // no text-encoding step.
            try
            {
                StringBuilder result = new StringBuilder();
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(sKey);
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.Zeros;
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(memoryStream, des.CreateEncryptor(), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                byte[] ret = memoryStream.ToArray();

                foreach (byte b in ret)
                {
                    result.AppendFormat("{0:X2}", b);
                }
                return result.ToString();
            }
            catch (Exception e)
            {
                return "加密失败:" + e.ToString();
            }
        }

        /// <summary>
        /// Tripledes Encrypt
        /// </summary>
        /// <param name="inputByteArray"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static byte[] TripleDESEncrypt2(byte[] inputByteArray, string sKey)
        {
            // Returns the raw ciphertext bytes instead of hex. Any exception, including one from a
            // bad key length, reaches the caller.
            try
            {
                StringBuilder result = new StringBuilder();
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(sKey);
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.Zeros;
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(memoryStream, des.CreateEncryptor(), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                byte[] ret = memoryStream.ToArray();

                return ret;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 将string转16进制字符串
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StringToHexString(String s)
        {
            // Produces lowercase hex, unlike the uppercase output of the encryptors. For example,
            // "A" becomes "41".
            byte[] raw = System.Text.Encoding.Default.GetBytes(s);
            string sRtn = string.Empty;
            for (int i = 0; i < raw.Length; i++)
            {
                string str = Convert.ToString(raw[i], 16);
                // Convert.ToString gives a single digit for values under 16, so the added "0"
                // keeps two characters per byte. For example, 0x0A becomes "0a".
                sRtn += str.Length == 1 ? "0" + str : str;
            }
            return sRtn;
        }

        /// <summary>
        /// Tripledes Decrypt
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string TripleDESDecrypt(string pToDecrypt, string sKey)
        {
            // Null or empty input is returned unchanged, without the key being checked.
            if (string.IsNullOrEmpty(pToDecrypt))
            {
                return pToDecrypt;
            }

            try
            {
                // Two hex digits make one byte, and an odd trailing character is ignored. For
                // example, "4A1" yields the single byte 0x4A.
                byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
                for (int x = 0; x < pToDecrypt.Length / 2; x++)
                {
                    int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                    inputByteArray[x] = (byte)i;
                }

                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(sKey);
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.Zeros;
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(),
                CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // MemoryStream.ToArray still returns its data after Close, which is what allows
                // the read below to come after closing.
                cs.Close();
                ms.Close();
                // Removing every NUL drops the zero padding, and it also drops any NUL characters
                // that were part of the original text.
                return Encoding.Default.GetString(ms.ToArray()).Replace("\0", "");
            }
            catch (Exception e)
            {
                // Like the encryptors, a failure comes back as text: the failure prefix plus the
                // exception details.
                return "解密失败:" + e.ToString();
            }
        }

        /// <summary>
        /// 将密钥文件转换成参数字符串
        /// </summary>
        /// <param name="pattern">正则匹配</param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string[] ReadKeySuper(string pattern, string path)
        {
            // Stays null when the file does not exist. ConvertFromKey reports that case as an
            // ArgumentException.
            string[] keys = null;
            if (File.Exists(path))
            {

                using (StreamReader sr = File.OpenText(path))
                {
                    try
                    {
                        string keyString = sr.ReadToEnd();
                        // Lowercasing lets the markers and labels match whatever their case in the
                        // file. Hex digits parse the same in either case.
                        keyString = keyString.ToLower();
                        //符号处理
                        keyString = keyString.Replace("\r\n", "");
                        // The lookbehind and lookahead capture only the text between the begin and
                        // end markers. Because '.' does not cross a newline, the content must sit
                        // on one line once CRLF pairs are removed.
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(?<=-----begin evmemex rsa key-----)(.*?)(?=-----end evmemex rsa key-----)");
                        System.Text.RegularExpressions.Match m = regex.Match(keyString);
                        if (m.Groups.Count > 0)
                        {
                            // A failed match leaves group 0 empty. Splitting that gives one empty
                            // entry, which ConvertFromKey rejects with length 1.
                            keyString = m.Groups[0].Value;
                            // Every label becomes ":", and then spaces are dropped. For example,
                            // "modulus: 0a ff public exponent: 01" becomes ":0aff:01", which
                            // splits into "", "0aff" and "01".
                            keyString = keyString.Replace("private exponent:", ":");
                            keyString = keyString.Replace("modulus:", ":");
                            keyString = keyString.Replace("public exponent:", ":");
                            keyString = keyString.Replace("prime p:", ":");
                            keyString = keyString.Replace("prime q:", ":");
                            keyString = keyString.Replace("prime exponent p:", ":");
                            keyString = keyString.Replace("prime exponent q:", ":");
                            keyString = keyString.Replace("crt coefficient:", ":");
                            keyString = keyString.Replace(" ", "");
                            keys = keyString.Split(':');
                        }
                        else
                        {
                            throw new Exception("ReadKeySuper -> No Key Content Find");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wraps any error in a new exception carrying the method-name prefix. The
                        // original stack trace is not kept.
                        throw new Exception("ReadKeySuper -> " + ex.Message);
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }
                }
            }
            return keys;
        }

        /// <summary>
        /// 将文件转换成RSAParameters
        /// </summary>
        /// <param name="path">文件地址</param>
        /// <returns></returns>
        private static RSAParameters ConvertFromKey(string pattern, string path)
        {
            string[] keys = ReadKeySuper(pattern, path);

            if (keys != null)
            {
                // Values are taken by position, not by label. Three entries mean a public key
                // (modulus, then exponent). Nine entries mean a private key whose labels must
                // appear in this order: private exponent, modulus, public exponent, prime p, prime
                // q, prime exponent p, prime exponent q, crt coefficient.
                if (keys.Length == 3)
                {
                    return new RSAParameters
                    {
                        Modulus = GetBase64Bytes(keys[1]),
                        Exponent = GetBase64Bytes(keys[2]),
                    };
                }
                else if (keys.Length == 9)
                {
                    return new RSAParameters
                    {
                        D = GetBase64Bytes(keys[1]),
                        Modulus = GetBase64Bytes(keys[2]),
                        Exponent = GetBase64Bytes(keys[3]),
                        P = GetBase64Bytes(keys[4]),
                        Q = GetBase64Bytes(keys[5]),
                        DP = GetBase64Bytes(keys[6]),
                        DQ = GetBase64Bytes(keys[7]),
                        InverseQ = GetBase64Bytes(keys[8])
                    };
                }
                else
                {
                    throw new ArgumentException("the key file content is incorrect." + keys.Length.ToString());
                }
            }
            else
            {
                throw new ArgumentException("the key file content is incorrect.2");
            }
        }

        /// <summary>
        /// 字符串转bytes
        /// </summary>
        /// <param name="sNum"></param>
        /// <returns></returns>
        private static Byte[] GetBase64Bytes(String sNum)
        {
            // Reads pairs of hex digits, so "0aff" gives {0x0A, 0xFF}. An odd length makes the
            // final Substring throw.
            byte[] result = new byte[sNum.Length / 2];

            int resultIndex = 0;
            for (int i = 0; i < sNum.Length; i = i + 2)
            {
                string bytex = sNum.Substring(i, 2);
                result[resultIndex++] = Convert.ToByte(bytex, 16);
            }
            return result;
        }

        /// <summary>
        /// RSA私钥算法
        /// </summary>
        /// <param name="inputStr">需要加密的字符串</param>
        /// <param name="privatePath">私钥文件路径</param>
        /// <returns></returns>
        public static string DecryptRSA(string inputStr, string privatePath)
        {
            // Produces a Base64 RSA signature over the UTF-8 bytes of inputStr rather than
            // decrypting anything. Signing needs the nine-entry private key file, because a public
            // key alone cannot sign.
            byte[] HashbyteSignature;

            try
            {
                System.Security.Cryptography.RSAParameters rsaparam = ConvertFromKey(":(.*?):", privatePath);
                System.Security.Cryptography.RSACryptoServiceProvider rsaCsp = new System.Security.Cryptography.RSACryptoServiceProvider();

                rsaCsp.ImportParameters(rsaparam);

                byte[] bytesIn = Encoding.UTF8.GetBytes(inputStr);

                SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider(); //SHA1加密；  

                // RSACryptoServiceProvider.SignData hashes with SHA-1 and signs using PKCS#1 v1.5
                // padding.
                HashbyteSignature = rsaCsp.SignData(bytesIn, sha);
            }
            catch (Exception e)
            {
                // Any failure, whether an unreadable key file or a failed signature, is written to
                // the console, and the method returns an empty string.
                Console.WriteLine(e.Message);
                return "";
            }

            return Convert.ToBase64String(HashbyteSignature);//Base64编码  
        }

        /// <summary>
        /// MD5加密操作
        /// </summary>
        /// <param name="Source">要进行加密操作的字符串</param>
        /// <returns>加密之后的字符串</returns>
        public static string DecryptMD5(string Source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // BitConverter yields uppercase byte pairs separated by dashes, such as "AB-01-…".
            // Removing the dashes leaves 32 uppercase hex characters.
            string s = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Source))).Replace("-", ""); //编译成16进制字符串
            return s;
        }

        public static string MD5File(string fileName)
        {
            return DecryptHelper.HashFile(fileName, "md5");
        }

        public static string HashFile(string fileName, string algName)
        {
            // A missing file gives an empty string rather than an exception.
            if (!System.IO.File.Exists(fileName))
                return string.Empty;
            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            byte[] hashBytes = HashData(fs, algName);
            fs.Close();
            return ByteArrayToHexString(hashBytes);
        }
        //得到散列的算法处理类
        public static byte[] HashData(System.IO.Stream stream, string algName)
        {
            if (algName == null)
            {
                throw new ArgumentNullException("algName 不能为 null");
            }
            System.Security.Cryptography.HashAlgorithm hashAlgorithm;
            // The algorithm name is compared case-insensitively, so "SHA1" and "Md5" both work.
            // Any other name throws.
            if (string.Compare(algName, "sha1", true) == 0)
            {
                hashAlgorithm = System.Security.Cryptography.SHA1.Create();
            }
            else
            {
                if (string.Compare(algName, "md5", true) != 0)
                {
                    throw new Exception("algName 只能使用 sha1 或 md5");
                }
                hashAlgorithm = System.Security.Cryptography.MD5.Create();
            }
            return hashAlgorithm.ComputeHash(stream);
        }

        //字节数组转换为字符串
        public static string ByteArrayToHexString(byte[] buf)
        {
            // A null array gives an empty string. Otherwise each byte adds two uppercase hex
            // digits.
            string returnStr = "";
            if (buf != null)
            {
                for (int i = 0; i < buf.Length; i++)
                {
                    returnStr += buf[i].ToString("X2");
                }
            }
            return returnStr;
        }

    }

    /// <summary>
    /// Encrypt handles RSA, MD5 and TripleDES. DES and SHA256 fall to its default branch and throw.
    /// </summary>
    public enum SymmProvEnum
    {
        RSA,
        DES,
        MD5,
        TripleDES,
        SHA256
    }
}
