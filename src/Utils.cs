using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Dorteria
{
    public static class Utils
    {
        /// <summary>
        /// A count for display: rounded to a whole number with thousands separators, e.g. 12,345.
        /// </summary>
        public static string FormatNumber(double value)
        {
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public static void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        /// <summary>
        /// "#RRGGBB" to a Color.
        /// </summary>
        public static Color ColorFromHTMLString(string html)
        {
            string hex = html.TrimStart('#');
            float r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
            float g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
            float b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
            return new Color(r, g, b);
        }
    }
}
