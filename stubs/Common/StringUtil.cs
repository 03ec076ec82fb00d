// Stand-in for KellermanSoftware.Common, which no registry serves: only the members this project calls.
using System.Linq;
using System.Text;

namespace KellermanSoftware.Common
{
    public static class StringUtil
    {
        /// <summary>
        /// Splits words: "OrderDate" gives "Order Date", "CustomerID" gives "Customer ID" and
        /// "order_date" gives "order date".
        /// </summary>
        public static string InsertSpaces(string value)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '_')
                    c = ' ';
                bool startsWord = i > 0 && char.IsUpper(c)
                    && (char.IsLower(value[i - 1]) || char.IsDigit(value[i - 1])
                        || (char.IsUpper(value[i - 1]) && i + 1 < value.Length && char.IsLower(value[i + 1])));
                if ((startsWord || c == ' ') && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                    sb.Append(' ');
                if (c != ' ')
                    sb.Append(c);
            }
            return sb.ToString().TrimEnd();
        }

        public static string CamelCase(string value)
        {
            return string.IsNullOrEmpty(value) ? value : char.ToLower(value[0]) + value.Substring(1);
        }

        public static string ExtractNumbers(string value)
        {
            return new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// The one-based field of the text between delimiters, or an empty string.
        /// </summary>
        public static string GetField(string text, int field, string delimiter)
        {
            string[] fields = text.Split(new[] { delimiter }, System.StringSplitOptions.None);
            return field >= 1 && field <= fields.Length ? fields[field - 1] : string.Empty;
        }
    }
}
