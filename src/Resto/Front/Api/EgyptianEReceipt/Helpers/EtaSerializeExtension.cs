using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Resto.Front.Api.EgyptianEReceipt.Helpers
{
    static class EtaSerializeExtension
    {
        /// <summary>
        /// The receipt's uuid: SHA-256, in lowercase hex, of the UTF-8 of the tax authority's
        /// canonical serialization of the JSON.
        /// </summary>
        public static string SerializeHash(string json)
        {
            var text = new StringBuilder();
            int i = 0;
            Serialize(json, ref i, text);

            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())).Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// Appends the canonical form of the value at i and moves i past it: each property as its
        /// quoted upper-case name followed by its value, each element of an array property
        /// preceded by that name again, and a simple value quoted as it stands in the text.
        /// </summary>
        private static void Serialize(string json, ref int i, StringBuilder text)
        {
            if (Next(json, ref i) != '{')
            {
                text.Append(Literal(json, ref i));
                return;
            }

            for (i++; Next(json, ref i) != '}';)
            {
                var name = Literal(json, ref i).ToUpperInvariant();
                text.Append(name);
                if (Next(json, ref i) != '[')
                {
                    Serialize(json, ref i, text);
                    continue;
                }

                for (i++; Next(json, ref i) != ']';)
                    Serialize(json, ref i, text.Append(name));
                i++;
            }
            i++;
        }

        /// <summary>
        /// Skips white space, commas and colons, and gives the character it stops at.
        /// </summary>
        private static char Next(string json, ref int i)
        {
            while (" \t\r\n,:".IndexOf(json[i]) >= 0)
                i++;
            return json[i];
        }

        /// <summary>
        /// Reads a string, number or literal as it stands, and gives it quoted.
        /// </summary>
        private static string Literal(string json, ref int i)
        {
            int start = i++;
            if (json[start] == '"')
            {
                while (json[i] != '"')
                    i += json[i] == '\\' ? 2 : 1;
                return json.Substring(start, ++i - start);
            }

            while (i < json.Length && ",}] \t\r\n".IndexOf(json[i]) < 0)
                i++;
            return $"\"{json.Substring(start, i - start)}\"";
        }
    }
}
