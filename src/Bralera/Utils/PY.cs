using System.Text;

namespace Bralera.Utils
{
    /// <summary>Pinyin initials of Chinese text.</summary>
    public static class PY
    {
        // The first GB2312 character of each initial's block (GB2312 orders its level-1 characters, up to 0xD7F9, by pinyin).
        private const string Bounds = "啊芭擦搭蛾发噶哈击喀垃妈拿哦啪期然撒塌挖昔压匝";
        private const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>The upper-case pinyin initial of each character; other characters stay as they are (letters upper-cased).</summary>
        public static string ToChineseSpell(string text)
        {
            var gb = Encoding.GetEncoding(936);
            var result = new StringBuilder();
            foreach (var c in text ?? "")
            {
                var code = Code(gb, c);
                var letter = char.ToUpperInvariant(c);
                if (code >= Code(gb, Bounds[0]) && code <= 0xD7F9)
                {
                    for (int i = Bounds.Length - 1; i >= 0; i--)
                    {
                        if (code >= Code(gb, Bounds[i]))
                        {
                            letter = Letters[i];
                            break;
                        }
                    }
                }
                result.Append(letter);
            }
            return result.ToString();
        }

        private static int Code(Encoding gb, char c)
        {
            var bytes = gb.GetBytes(c.ToString());
            return bytes.Length < 2 ? 0 : bytes[0] * 256 + bytes[1];
        }
    }
}
