/*
 * Reversibly scrambles ASCII passwords. Encryption maps each byte to two characters of a shuffled
 * 66-character table and prefixes "*", and UnEncryption looks those characters back up to rebuild
 * the bytes. The static constructor creates the shared Random and permutes the table once before
 * any call, and both directions depend on that table. Because each pair carries random high bits,
 * encrypting the same text twice usually gives different output that decodes to the same text.
 */
#region using directives

using System;
using System.Text;
using Quarolia.Common;
using System.Xml.Serialization;
#endregion
namespace Quarolia.Database
{
    /// <summary>
    /// 실사용 중인 XE 5.x~6.x 대의 암호화 기법을 담아놓은 Class.
    /// </summary>
    public static class PasswdEncryption
    {
        private static byte[] m_TB;
        private static Random _rnd;

        static PasswdEncryption()
        {
            _rnd = new Random();
            InitTB();
        }
        #region public 메서드
        /// <summary>
        /// XE에서 제공하는 암호화 변환을 수행한다.
        /// </summary>
        /// <param name="plainText">암호화전 문자열.</param>
        /// <remarks>XE에서 모두 보호된 비밀번호는 첫글자가 *이다.</remarks>
        public static string Encryption(string plainText)
        {
            if (String.IsNullOrEmpty(plainText)) return "";

            // Characters outside ASCII become '?' here, so they do not survive the round trip.
            byte[] source = Encoding.ASCII.GetBytes(plainText);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < source.Length; i++)
            {
                sb.Append(CryptOneChar(source[i]));
            }

            return "*" + sb.ToString();
        }

        /// <summary>
        /// CRM_Access DB에 있는 XE비밀번호를 해독한다.
        /// </summary>
        /// <param name="cipherText">해독하고자 하는 문자열.</param>
        /// <returns>해독된 문자열.</returns>
        public static string UnEncryption(string cipherText)
        {
            byte[] result = new byte[1];

            if (cipherText.StartsWith("*"))
            {
                // A "*" followed by 2n characters gives n bytes. Text without the leading "*"
                // returns a single NUL character, and null input throws.
                result = new byte[(cipherText.Length - 1) / 2];

                for (int i = 1; i < cipherText.Length - 1; i += 2)
                {
                    byte unChar = DeCryptPairChar(cipherText.Substring(i, 2));
                    result[(i - 1) / 2] = unChar;
                }
            }
            return Encoding.ASCII.GetString(result);
        }
        #endregion

        #region private 메서드

        private static string CryptOneChar(byte B)
        {
            byte[] pairB = new byte[2];

            // For example, 'A' (0x41) splits into nibbles 4 and 1. Random high parts 2 and 0 then
            // give table indices 36 and 1, so only entries 0 to 47 are ever used.
            pairB[0] = (byte)((B & 0xF0) >> 4);
            pairB[1] = (byte)(B & 0xf);

            pairB[0] |= (byte)(_rnd.Next(0, 3) << 4);
            pairB[1] |= (byte)(_rnd.Next(0, 3) << 4);

            pairB[0] = m_TB[pairB[0]];
            pairB[1] = m_TB[pairB[1]];
            return Encoding.ASCII.GetString(pairB);
        }

        private static byte DeCryptPairChar(string s)
        {
            byte rtn = 0;
            byte[] bSource = Encoding.ASCII.GetBytes(s);

            if (bSource.Length == 2)
            {
                byte tmpFind = 0;
                byte b1 = 0;
                byte b2 = 0;

                // Because the table is a permutation, each character matches at most one index; a
                // character not in the table leaves the index at 0.
                for (int i = 0; i < m_TB.Length; i++)
                {
                    if (m_TB[i] == bSource[0])
                    {
                        tmpFind = (byte)i;
                    }
                }

                for (int i = 0; i < m_TB.Length; i++)
                {
                    if (m_TB[i] == bSource[1])
                    {
                        b2 = (byte)i;
                    }
                }

                // Masking with 0xF drops the random high bits, so index 36 gives nibble 4 again
                // and the pair 36, 1 rebuilds 0x41.
                b1 = (byte)((tmpFind & (byte)0xf) << 4);
                b2 = (byte)(b2 & (byte)0xf);
                rtn = (byte)(b1 + b2);
            }

            return rtn;
        }
        private static void InitTB()
        {
            string baseString = @"@#$%1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            m_TB = Encoding.ASCII.GetBytes(baseString);

            for (int i = 0; i < m_TB.Length; i++)
            {
                byte t;
                int iTo = i;

                do 
                {
                    // Each step moves at least once and never lands on index 0. Swapping keeps the
                    // table a permutation of the 66 distinct characters, which decoding relies on.
                    iTo = (iTo + 2 * i + 31) % m_TB.Length;
                } while (iTo == 0) ;                 

                t = m_TB[iTo];

                m_TB[iTo] = m_TB[i];
                m_TB[i] = t;
            }
        }
        #endregion
    }
}
