/*
 * Computes a hex MAC over a UTF-8 string with a 3DES key given in hex. Mac pads the input with
 * zeros to a multiple of 8 bytes and XORs all 8-byte blocks together. It turns that block into 16
 * uppercase hex characters and runs the two 8-byte halves of that text through encrypt, XOR,
 * encrypt using trides_crypt. trides_crypt expands a 16-byte key to 24 bytes and calls
 * Des3EncodeECB, and the final 8-byte block comes back as 16 hex characters.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CashRegisterApp.Common.Tools
{
    public class MacHelper
    {
        /// <summary>
        /// keyStr is expected to hold 16 or 24 bytes in hex. For a 10-byte input, lenPad is 2 and
        /// lenNeed is 6, which gives 16 bytes, or two blocks.
        /// </summary>
        public static string Mac(string keyStr, string inputStr)
        {
            var bytesKey = hexStringToBytes(keyStr);
            var bytesIniStr = Encoding.UTF8.GetBytes(inputStr);
            int lenOri = bytesIniStr.Length;
            var lenPad = lenOri % 8;
            int lenNeed = 0;
            if (lenPad != 0)
            {
                lenNeed = 8 - (lenOri % 8);
            }
            int index = 0;//每次8位
            // The new array is zero-filled, so the bytes past the input form the zero padding.
            var bytesReal = new byte[bytesIniStr.Length + lenNeed];
            Array.Copy(bytesIniStr, 0, bytesReal, 0, lenOri);

            //已经是8的倍数，进行异或
            //1.第一块数组
            byte[] first = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            Array.Copy(bytesReal, index, first, 0, 8);
            index += 8;

            // The loop starts at block 1 because block 0 already sits in first.
            for (int i = 1; i < bytesReal.Length / 8; i++)
            {
                byte[] ntmp = new byte[8];
                Array.Copy(bytesReal, index, ntmp, 0, 8);
                first = bytesXOR(first, ntmp);
                index += 8;
            }

            // The 8-byte XOR result becomes 16 ASCII hex characters. Those 16 bytes are split into
            // the left and right halves below.
            var bytes = Encoding.UTF8.GetBytes(bytesToHexString(first));
            //4.最后一块左右8字节分块异或
            byte[] left = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            Array.Copy(bytes, 0, left, 0, 8);
            byte[] right = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            Array.Copy(bytes, 8, right, 0, 8);
            // Encrypts the left half, XORs the result with the right half, and encrypts that again
            // under the same key.
            var res = bytesToHexString(trides_crypt(bytesXOR(trides_crypt(left, bytesKey), right), bytesKey));
            return res;
        }

        ///
        /// 加密入口函数trides_crypt
        /// @input:data输入的字节数组
        /// @input:key 密钥数组
        /// @result: 数据字节数组或NULL
        ///
        private static byte[] trides_crypt(byte[] data, byte[] key)
        {
            // Zero-pads data up to a multiple of 8, e.g. 5 bytes become 8. A 16-byte key K1K2
            // becomes K1K2K1 by copying its first 8 bytes to offset 16. Any exception returns
            // null.
            try
            {
                byte[] triDes24 = new byte[24];
                int lLen = 0;
                if (data.Length % 8 != 0)
                {
                    lLen = data.Length - (data.Length % 8) + 8;
                }
                else
                {
                    lLen = data.Length;
                }

                byte[] buffer = null;
                if (lLen != 0)
                {
                    buffer = new byte[lLen];
                }
                for (int j = 0; j < lLen; j++)
                {
                    buffer[j] = 0;
                }
                Array.Copy(data, 0, buffer, 0, data.Length);
                // 根据密钥的长度进行相应的设置，如果密钥长度不足24位，则直接在后面补8个字节，使其位24位长度
                if (key.Length == 16)
                {
                    Array.Copy(key, 0, triDes24, 0, key.Length);
                    Array.Copy(key, 0, triDes24, 16, 8);
                }
                else
                {
                    Array.Copy(key, 0, triDes24, 0, 24);
                }

                // ECB 不使用 IV；Mono 要求其长度为 8 字节
                return Des3EncodeECB(triDes24, buffer, new byte[8]);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 对数组进行3des加密(ECB模式)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        private static byte[] Des3EncodeECB(byte[] key, byte[] data, byte[] iv)
        {
            // ECB with no padding requires the data length to be a multiple of 8, which
            // trides_crypt guarantees. ECB ignores the iv. Only CryptographicException is caught
            // here; any other exception reaches the caller's catch.
            try
            {
                using (MemoryStream mStream = new MemoryStream())
                {   //实例化内存流MemoryStream
                    using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider())
                    {
                        //设置 TripleDesCryptoServiceProvider的属性：CipherMode为ECB、PaddingMode为None
                        tdsp.Mode = CipherMode.ECB;
                        tdsp.Padding = PaddingMode.None;
                        using (CryptoStream cStream = new CryptoStream(mStream, tdsp.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                        {//获取根据该key,iv得到的加密对象
                            cStream.Write(data, 0, data.Length);
                            cStream.FlushFinalBlock();
                            // This is read after FlushFinalBlock so that every encrypted block is
                            // in the stream.
                            byte[] ret = mStream.ToArray();
                            cStream.Close();
                            mStream.Close();
                            return ret;
                        }
                    }
                }
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        ///  字节异或
        /// @input1:src1 源1
        /// @input2:src2 源2
        /// </summary>
        /// <param name="src1"></param>
        /// <param name="src2"></param>
        /// <returns></returns>
        private static byte byteXOR(byte src1, byte src2)
        {
            return (byte)(src1 ^ src2);
        }

        /// <summary>
        /// 字节数组异或
        /// @input1:src1  源数组1
        /// @input2:src2 源数据2
        /// @result: 异或结果，长度不一致时为null
        /// </summary>
        /// <param name="src1"></param>
        /// <param name="src2"></param>
        /// <returns></returns>
        private static byte[] bytesXOR(byte[] src1, byte[] src2)
        {
            // Lengths that differ give null instead of a partial result, so both arrays must have
            // the same size, e.g. two 8-byte blocks.
            int len = src1.Length;
            if (len != src2.Length)
            {
                return null;
            }
            byte[] result = new byte[len];
            for (int i = 0; i < len; i++)
            {
                result[i] = byteXOR(src1[i], src2[i]);
            }
            return result;
        }

        /// <summary>
        /// Two uppercase digits per byte, e.g. 0x0A becomes "0A", so the output is twice the input
        /// length.
        /// </summary>
        private static String bytesToHexString(byte[] bArray)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= (bArray.Length); i++)
            {
                sb.Append(string.Format("{0:X2}", bArray[i - 1]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Spaces are removed first, an empty string gives null, and a pair that is not hex becomes
        /// 0, e.g. "1G" gives 0x00.
        /// </summary>
        private static byte[] hexStringToBytes(string mHex)
        {
            mHex = mHex.Replace(" ", "");
            if (mHex.Length <= 0) return null;
            byte[] vBytes = new byte[mHex.Length / 2];
            for (int i = 0; i < mHex.Length; i += 2)
                if (!byte.TryParse(mHex.Substring(i, 2),
                       System.Globalization.NumberStyles.HexNumber, null, out vBytes[i / 2]))
                    vBytes[i / 2] = 0;
            return vBytes;
        }
    }
}
