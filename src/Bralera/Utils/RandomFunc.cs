using System;
using System.Text;

namespace Bralera.Utils
{
    /// <summary>Random values for generated test data.</summary>
    public class RandomFunc
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Digits = "0123456789";

        public Random randomObj { get; } = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>A number of length digits that starts with prefix (e.g. 13, "69": an EAN-13 of China).</summary>
        public string getRandomNumber(int length, string prefix)
        {
            var sb = new StringBuilder(prefix ?? "");
            while (sb.Length < length)
                sb.Append(Digits[randomObj.Next(Digits.Length)]);
            return sb.ToString();
        }

        /// <summary>length capital letters, with digits among them when withDigits.</summary>
        public string GetRandomChars(int length, bool withDigits)
        {
            var pool = withDigits ? Letters + Digits : Letters;
            var sb = new StringBuilder();
            for (int i = 0; i < length; i++)
                sb.Append(pool[randomObj.Next(pool.Length)]);
            return sb.ToString();
        }

        /// <summary>length Chinese characters (the CJK unified ideographs).</summary>
        public string GetRandomChinese(int length)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < length; i++)
                sb.Append((char)randomObj.Next(0x4E00, 0x9FA6));
            return sb.ToString();
        }

        /// <summary>A mainland mobile number: 1, a network digit, nine digits.</summary>
        public string GetRandomMobile()
        {
            return "1" + "35789"[randomObj.Next(5)] + getRandomNumber(9, "");
        }

        /// <summary>A time within the last days days, as yyyy-MM-dd HH:mm:ss.</summary>
        public string GetRandomTimeString(int days)
        {
            return DateTime.Now.AddSeconds(-randomObj.NextDouble() * days * 86400).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
