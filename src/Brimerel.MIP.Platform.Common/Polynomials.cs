using System;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Polynomials given by their coefficients in ascending order, p(x) = c0 + c1·x + c2·x² + ….
    /// </summary>
    public static class Polynomials
    {
        /// <summary>
        /// Value of the polynomial at x (Horner's scheme).
        /// </summary>
        public static double EvaluatePolynomial(double[] coefficients, double x)
        {
            double value = 0;
            for (int k = coefficients.Length - 1; k >= 0; k--)
            {
                value = value * x + coefficients[k];
            }

            return value;
        }

        /// <summary>
        /// Number of distinct real roots of p′ strictly inside (min, max), i.e. extrema of p there; 0 for degree &lt; 2.
        /// With shifted, the coefficients are in t = x - min (spline pieces), so the interval is (0, max - min).
        /// </summary>
        public static int ComputeFunctionExtrema(double[] coefficients, int degree, double min, double max, bool shifted)
        {
            if (coefficients == null || degree < 2)
            {
                return 0;
            }

            int n = Math.Min(degree, coefficients.Length - 1);
            if (n < 2)
            {
                return 0;
            }

            var derivative = new double[n];
            for (int k = 1; k <= n; k++)
            {
                derivative[k - 1] = k * coefficients[k];
            }

            double low = shifted ? 0.0 : min;
            double high = shifted ? max - min : max;
            PolynomialRootFinding.PolynomialRootsAlglib(derivative, n - 1, out double[] roots);
            int count = 0;
            foreach (double root in roots)
            {
                if (root > low && root < high)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
