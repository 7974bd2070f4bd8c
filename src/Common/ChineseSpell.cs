/*
 * Turns text into capital initial letters. ASCII letters and digits are kept, other ASCII is
 * dropped, and every other character is looked up by its two-byte GB2312 code.
 */
using System.Text;

namespace Common
{
    /// <summary>
    /// 汉字拼音首字母
    /// </summary>
    public static class ChineseSpell
    {
        // GB2312 一级汉字按拼音排序，每个首字母的起始区位码
        private static readonly int[] m_Areas = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string m_Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        public static string GetChineseSpell(string text)
        {
            StringBuilder spell = new StringBuilder();
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            foreach (char c in text ?? "")
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        spell.Append(c);
                    }
                    continue;
                }
                // Characters whose GB2312 encoding is shorter than two bytes are skipped.
                byte[] bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length < 2)
                {
                    continue;
                }
                // Bytes 176 and 161 give 176 × 256 + 161 = 45217, the first range start, so the
                // letter is A; codes outside every range add nothing.
                int code = bytes[0] * 256 + bytes[1];
                for (int i = 0; i < m_Letters.Length; i++)
                {
                    if (code >= m_Areas[i] && code < m_Areas[i + 1])
                    {
                        spell.Append(m_Letters[i]);
                        break;
                    }
                }
            }
            return spell.ToString();
        }
    }
}
