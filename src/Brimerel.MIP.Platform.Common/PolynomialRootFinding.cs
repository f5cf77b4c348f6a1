using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Real roots of polynomials by real-root isolation: the roots of p′ (found recursively) split the
    /// Cauchy bound interval into monotone pieces, and each sign change is bisected. Unlike a companion
    /// matrix this stays exact when the leading coefficient is rounding noise (spline pieces).
    /// </summary>
    public static class PolynomialRootFinding
    {
        /// <summary>
        /// Real roots, ascending, of the polynomial with ascending coefficients up to the given degree;
        /// roots has degree slots, and slots without a real root hold NaN.
        /// </summary>
        public static void PolynomialRootsAlglib(double[] coefficients, int degree, out double[] roots)
        {
            roots = new double[Math.Max(degree, 0)];
            for (int i = 0; i < roots.Length; i++)
            {
                roots[i] = double.NaN;
            }

            if (coefficients == null || degree < 1)
            {
                return;
            }

            int n = Math.Min(degree, coefficients.Length - 1);
            while (n > 0 && coefficients[n] == 0)
            {
                n--;
            }

            var c = new double[n + 1];
            Array.Copy(coefficients, c, n + 1);
            if (n < 1 || Array.Exists(c, v => !double.IsFinite(v)))
            {
                return;
            }

            // Cauchy bound, capped so that |x|^n cannot overflow while evaluating.
            double bound = 0;
            for (int k = 0; k < n; k++)
            {
                bound = Math.Max(bound, Math.Abs(c[k] / c[n]));
            }

            bound = Math.Min(1 + bound, Math.Pow(10, 250.0 / n));
            List<double> found = RealRoots(c, -bound, bound);
            for (int i = 0; i < found.Count && i < roots.Length; i++)
            {
                roots[i] = found[i];
            }
        }

        private static List<double> RealRoots(double[] c, double low, double high)
        {
            var roots = new List<double>();
            int n = c.Length - 1;
            if (n == 1)
            {
                double root = -c[0] / c[1];
                if (root > low && root < high)
                {
                    roots.Add(root);
                }

                return roots;
            }

            var derivative = new double[n];
            for (int k = 1; k <= n; k++)
            {
                derivative[k - 1] = k * c[k];
            }

            var points = new List<double> { low };
            points.AddRange(RealRoots(derivative, low, high));
            points.Add(high);
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double a = points[i];
                double b = points[i + 1];
                double fa = Polynomials.EvaluatePolynomial(c, a);
                double fb = Polynomials.EvaluatePolynomial(c, b);
                if (fa == 0 && i > 0)
                {
                    AddDistinct(roots, a);
                }
                else if (fa != 0 && fb != 0 && (fa < 0) != (fb < 0))
                {
                    AddDistinct(roots, Bisect(c, a, b, fa));
                }
            }

            return roots;
        }

        private static double Bisect(double[] c, double a, double b, double fa)
        {
            while (true)
            {
                double mid = a + ((b - a) / 2);
                if (mid <= a || mid >= b)
                {
                    return mid;
                }

                double fm = Polynomials.EvaluatePolynomial(c, mid);
                if (fm == 0)
                {
                    return mid;
                }

                if ((fm < 0) == (fa < 0))
                {
                    a = mid;
                    fa = fm;
                }
                else
                {
                    b = mid;
                }
            }
        }

        private static void AddDistinct(List<double> roots, double root)
        {
            if (roots.Count == 0 || roots[roots.Count - 1] != root)
            {
                roots.Add(root);
            }
        }
    }
}
