using System.Text.RegularExpressions;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Names of the formula variables that classification and quality control offer: "[sample]",
    /// "[sample:A1]" for a replicate, "[sample SET]" for all replicates and "[sample AVG]" for their average
    /// </summary>
    public static class ReaderCommonHelpers
    {
        public const string Wildcard = "*";

        /// <summary>
        /// Matches one bracketed name that holds the wildcard and no inner brackets. "[* AVG]"
        /// matches, but "[a][b]" has no star and does not.
        /// </summary>
        private static readonly Regex GenericVariable = new Regex(@"\[[^\[\]]*\*[^\[\]]*\]");

        public static string ToVariableName(this string name)
        {
            return "[" + name + "]";
        }

        public static string ToVariableName(this string name, int x, int y, int wellCountY, char separator = ':')
        {
            return "[" + name + separator + CommonHelpers.GetWellAddress(y, wellCountY, x) + "]";
        }

        public static string ToAllReplicatesVariableName(this string sampleName)
        {
            return "[" + sampleName + " SET]";
        }

        public static string ToAverageVariableName(this string sampleName)
        {
            return "[" + sampleName + " AVG]";
        }

        /// <summary>
        /// The sample of a replicate variable "[sample A1]", or null
        /// </summary>
        public static string ExtractSampleFromReplicateVariableName(string variableName)
        {
            var separatorIndex = variableName.LastIndexOf(' ');
            // An index below 1 covers both no space (-1) and a space right after "[". The result
            // drops the "[" and the address, so "[Std A1]" gives "Std".
            return separatorIndex < 1 ? null : variableName.Substring(1, separatorIndex - 1);
        }

        public static string ToSymbol(this string name)
        {
            return name;
        }

        public static string ToSymbol(this string name, int x, int y, int wellCountY)
        {
            return name + " " + CommonHelpers.GetWellAddress(y, wellCountY, x);
        }

        public static string ExtractSymbol(this string variableName)
        {
            // Trim removes every leading and trailing bracket, so "[[a]]" also gives "a".
            return variableName.Trim('[', ']');
        }

        /// <summary>
        /// True when the formula holds a variable with the wildcard
        /// </summary>
        public static bool IsFormulaGeneric(this string formula)
        {
            return formula != null && GenericVariable.IsMatch(formula);
        }

        public static string InsertActualVariable(this string formula, string variableName)
        {
            // Every wildcard variable becomes the same name. With the evaluator, a "$" in the name
            // is used as is and never read as a substitution.
            return GenericVariable.Replace(formula, m => variableName);
        }
    }
}
