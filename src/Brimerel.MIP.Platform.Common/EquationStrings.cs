/*
 * Builds display text for fitted polynomial and 4PL/5PL equations. Each form comes in two
 * variants: with formatted numbers, or with letters plus a letter-to-value map. All public methods
 * share small helpers. Axis writes an axis name under its transformation, Power adds exponents,
 * Signed moves a minus sign into the joining operator, and Format picks fixed decimals or G6. Null
 * or too-short coefficient arrays give an empty string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Display texts of fitted equations. Axis transformations are given as ints: 0 linear, 1 log, 2 inverse.
    /// </summary>
    public static class EquationStrings
    {
        /// <summary>
        /// Coefficient k is named Letters[k], so the constant is a and the x term is b.
        /// </summary>
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// The polynomial with its numbers, e.g. "y = 0.12 + 1.23·x - 0.5·x^2"; decimals -1 gives six significant digits.
        /// </summary>
        public static string GetPolynomialEquationString(double[] coefficients, int xAxisTransformation, int yAxisTransformation, int decimals)
        {
            if (coefficients == null || coefficients.Length == 0)
            {
                return string.Empty;
            }

            string x = Axis("x", xAxisTransformation);
            // The constant comes first, unsigned. With decimals 2, {0.1234, 1.5} gives "y = 0.12 +
            // 1.50·x".
            var equation = new StringBuilder(Axis("y", yAxisTransformation) + " = " + Format(coefficients[0], decimals));
            for (int k = 1; k < coefficients.Length; k++)
            {
                // Signed turns −0.5 into " - 0.50" (decimals 2), so the text never shows "+ -".
                equation.Append(Signed(coefficients[k], decimals)).Append('·').Append(Power(x, k));
            }

            return equation.ToString();
        }

        /// <summary>
        /// The polynomial with letters, e.g. "y = a + b·x + c·x^2"; fills coefficientsOut with letter → value.
        /// </summary>
        public static string GetGenericPolynomialEquationString(double[] coefficients, Dictionary<string, string> coefficientsOut, int xAxisTransformation, int yAxisTransformation)
        {
            if (coefficients == null || coefficients.Length == 0)
            {
                return string.Empty;
            }

            string x = Axis("x", xAxisTransformation);
            // The constant is always written "a", whatever its value.
            var equation = new StringBuilder(Axis("y", yAxisTransformation) + " = a");
            for (int k = 1; k < coefficients.Length; k++)
            {
                equation.Append(" + ").Append(Letters[k]).Append('·').Append(Power(x, k));
            }

            // The map gets G6 values under the keys "a", "b", and so on, for the same coefficients
            // the equation names.
            Fill(coefficients, coefficientsOut, Letters);
            return equation.ToString();
        }

        /// <summary>
        /// The 4PL or 5PL curve with its numbers, y = d + (a - d)/(1 + (x/c)^b)[^g] with {a, b, c, d, g} = coefficients[0..4].
        /// </summary>
        public static string GetLogisticEquationString(double[] coefficients, int xAxisTransformation, int yAxisTransformation, int decimals)
        {
            // Four coefficients give 4PL; a fifth adds the exponent g.
            if (coefficients == null || coefficients.Length < 4)
            {
                return string.Empty;
            }

            // The "(a - d)" part comes from Signed(−d). With decimals 1, {0.1, 1, 50, 2} gives "y
            // = 2.0 + (0.1 - 2.0)/(1 + (x/50.0)^1.0)".
            return Logistic(
                Axis("x", xAxisTransformation),
                Axis("y", yAxisTransformation),
                Format(coefficients[0], decimals),
                Format(coefficients[1], decimals),
                Format(coefficients[2], decimals),
                Format(coefficients[3], decimals),
                Signed(-coefficients[3], decimals),
                coefficients.Length > 4 ? Format(coefficients[4], decimals) : null);
        }

        /// <summary>
        /// The 4PL or 5PL curve with letters, "y = d + (a - d)/(1 + (x/c)^b)" (and "^g" for 5PL); fills coefficientsOut with letter → value.
        /// </summary>
        public static string GetGenericLogisticEquationString(double[] coefficients, Dictionary<string, string> coefficientsOut, int xAxisTransformation, int yAxisTransformation)
        {
            if (coefficients == null || coefficients.Length < 4)
            {
                return string.Empty;
            }

            // The fifth coefficient is named g, not e; coefficients past the fifth get no map
            // entry.
            Fill(coefficients, coefficientsOut, "abcdg");
            return Logistic(Axis("x", xAxisTransformation), Axis("y", yAxisTransformation), "a", "b", "c", "d", " - d", coefficients.Length > 4 ? "g" : null);
        }

        private static string Logistic(string x, string y, string a, string b, string c, string d, string minusD, string g)
        {
            string equation = y + " = " + d + " + (" + a + minusD + ")/(1 + (" + x + "/" + c + ")^" + b + ")";
            return g == null ? equation : equation + "^" + g;
        }

        private static void Fill(double[] coefficients, Dictionary<string, string> coefficientsOut, string letters)
        {
            // Passing null for the map is allowed and just skips filling it.
            if (coefficientsOut == null)
            {
                return;
            }

            // Filling stops at whichever runs out first, coefficients or letters.
            for (int k = 0; k < coefficients.Length && k < letters.Length; k++)
            {
                // Existing keys are overwritten. G6 writes 1234567 as "1.23457E+06".
                coefficientsOut[letters[k].ToString()] = Format(coefficients[k], -1);
            }
        }

        private static string Axis(string name, int transformation)
        {
            // Any value other than 1 or 2 leaves the axis untransformed.
            switch (transformation)
            {
                case 1: return "log(" + name + ")";
                case 2: return "1/" + name;
                default: return name;
            }
        }

        private static string Power(string x, int k)
        {
            if (k == 1)
            {
                return x;
            }

            // An inverse axis is wrapped so its power stays readable: "(1/x)^2". A log axis needs
            // no wrapping: "log(x)^2".
            return (x.Contains("/") ? "(" + x + ")" : x) + "^" + k.ToString(CultureInfo.InvariantCulture);
        }

        private static string Signed(double value, int decimals)
        {
            // Zero takes the " + " branch.
            return value < 0 ? " - " + Format(-value, decimals) : " + " + Format(value, decimals);
        }

        private static string Format(double value, int decimals)
        {
            // A negative decimals value selects G6; otherwise the fixed format "F" plus decimals
            // is used. The invariant culture keeps '.' as the decimal separator.
            return value.ToString(decimals < 0 ? "G6" : "F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
