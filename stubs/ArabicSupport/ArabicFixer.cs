// Stand-in for the ArabicSupport plug-in: turns Arabic text into the letter forms a left-to-right
// renderer needs. Each letter takes its isolated, final, initial or medial presentation form from
// its neighbours (lam and alef join into one ligature), and each line is put in right-to-left order,
// runs of Latin letters and digits keeping their own order.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        /// <summary>First presentation form and number of forms (1, 2 or 4) of each letter.</summary>
        static readonly Dictionary<char, (int first, int forms)> Letters = BuildTable();

        static Dictionary<char, (int, int)> BuildTable()
        {
            var table = new Dictionary<char, (int, int)>();
            string letters = "\u0621\u0622\u0623\u0624\u0625\u0626\u0627\u0628\u0629\u062A\u062B\u062C\u062D\u062E\u062F\u0630\u0631\u0632\u0633\u0634\u0635\u0636\u0637\u0638\u0639\u063A\u0641\u0642\u0643\u0644\u0645\u0646\u0647\u0648\u0649\u064A";
            int[] forms = { 1, 2, 2, 2, 2, 4, 2, 4, 2, 4, 4, 4, 4, 4, 2, 2, 2, 2, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 2, 2, 4 };
            int code = 0xFE80;
            for (int i = 0; i < letters.Length; i++) { table[letters[i]] = (code, forms[i]); code += forms[i]; }
            return table;
        }

        static readonly Dictionary<char, int> LamAlef = new Dictionary<char, int> { { '\u0622', 0xFEF5 }, { '\u0623', 0xFEF7 }, { '\u0625', 0xFEF9 }, { '\u0627', 0xFEFB } };

        static bool IsMark(char c) { return c >= '\u064B' && c <= '\u065F'; }
        static bool JoinsNext(char c) { return Letters.TryGetValue(c, out var l) && l.forms == 4; }

        public static string Fix(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return string.Join("\n", text.Split('\n').Select(line => Reorder(Shape(line))));
        }

        static string Shape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (!Letters.TryGetValue(c, out var letter)) { sb.Append(c); continue; }
                int p = i - 1; while (p >= 0 && IsMark(s[p])) p--;
                int n = i + 1; while (n < s.Length && IsMark(s[n])) n++;
                bool prevJoins = p >= 0 && JoinsNext(s[p]);
                if (c == '\u0644' && n < s.Length && LamAlef.TryGetValue(s[n], out int ligature))
                {
                    sb.Append((char)(ligature + (prevJoins ? 1 : 0)));
                    i = n;
                    continue;
                }
                bool nextJoins = n < s.Length && Letters.TryGetValue(s[n], out var next) && next.forms > 1 && letter.forms == 4;
                int form = letter.forms == 1 ? 0 : prevJoins && nextJoins ? 3 : prevJoins ? 1 : nextJoins ? 2 : 0;
                sb.Append((char)(letter.first + form));
            }
            return sb.ToString();
        }

        static bool IsLeftToRight(char c) { return c < 128 && char.IsLetterOrDigit(c); }
        static bool IsNeutral(char c) { return c < 128 && !char.IsLetterOrDigit(c); }

        /// <summary>Latin runs keep their order, and so do the spaces and marks between two of them.</summary>
        static string Reorder(string s)
        {
            var ltr = new bool[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                if (IsLeftToRight(s[i])) { ltr[i] = true; continue; }
                if (!IsNeutral(s[i]) || i == 0 || !ltr[i - 1]) continue;
                int j = i; while (j < s.Length && IsNeutral(s[j])) j++;
                if (j < s.Length && IsLeftToRight(s[j])) for (int k = i; k < j; k++) ltr[k] = true;
            }
            var runs = new List<string>();
            for (int i = 0; i < s.Length;)
            {
                int start = i;
                while (i < s.Length && ltr[i] == ltr[start]) i++;
                string run = s.Substring(start, i - start);
                runs.Add(ltr[start] ? run : new string(run.Reverse().ToArray()));
            }
            runs.Reverse();
            return string.Concat(runs);
        }
    }
}
