using System.Text;

namespace Bralera.Utils
{
    /// <summary>Pinyin helpers.</summary>
    public static class PY
    {
        // First GB2312 code of each initial (the level-1 hanzi are ordered by pinyin), then the end.
        private static readonly int[] Bounds = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC,
            0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        private const string Initials = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>The pinyin initial of each character (capital letters); other characters stay as they are.</summary>
        public static string ToChineseSpell(string text)
        {
            var gb = Encoding.GetEncoding("gb2312");
            var result = new StringBuilder();
            foreach (var c in text ?? "")
            {
                var bytes = gb.GetBytes(c.ToString());
                var code = bytes.Length == 2 ? bytes[0] << 8 | bytes[1] : 0;
                var initial = char.ToUpperInvariant(c);
                for (int i = 0; i < Initials.Length; i++)
                {
                    if (code >= Bounds[i] && code < Bounds[i + 1])
                        initial = Initials[i];
                }
                result.Append(initial);
            }
            return result.ToString();
        }
        private const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        private static int Code(Encoding gb, char c)
        {
            var bytes = gb.GetBytes(c.ToString());
            return bytes.Length < 2 ? 0 : bytes[0] * 256 + bytes[1];
        }
    }
}
