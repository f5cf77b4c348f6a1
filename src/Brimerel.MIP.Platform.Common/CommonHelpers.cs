using System.Globalization;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Helpers shared by the steps.
    /// </summary>
    public static class CommonHelpers
    {
        /// <summary>
        /// Well address from 0-based indices: row letters A..Z, AA, AB, … and the 1-based column number, e.g. (0, 8, 0) gives "A1".
        /// Empty for a negative index or a row outside rowCount.
        /// </summary>
        public static string GetWellAddress(int row, int rowCount, int column)
        {
            if (row < 0 || column < 0 || row >= rowCount)
            {
                return string.Empty;
            }

            string letters = string.Empty;
            for (int r = row + 1; r > 0; r = (r - 1) / 26)
            {
                letters = (char)('A' + ((r - 1) % 26)) + letters;
            }

            return letters + (column + 1).ToString(CultureInfo.InvariantCulture);
        }
    }
}
