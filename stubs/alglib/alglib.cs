// A small replacement for the parts of ALGLIB that the curve fits call, handing the work to
// MathNet.Numerics, because ALGLIB isn't served by the package feed. Only the members the fits
// use are here, with the signatures they call; the numbers come from MathNet (least squares,
// cubic splines, Levenberg-Marquardt) and what MathNet does not expose (spline coefficient
// tables, power-basis conversion, fit reports) is computed here.
using System;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Optimization;

/// <summary>
/// The ALGLIB functions used by the curve fits: polynomial least squares, 1-D splines and 4PL/5PL logistic fits.
/// </summary>
public static class alglib
{
    /// <summary>
    /// A 1-D spline: the x-sorted nodes, the piecewise table and the MathNet interpolation that evaluates it.
    /// </summary>
    public sealed class spline1dinterpolant
    {
        internal int N;
        internal double[,] Table;
        internal IInterpolation Curve;
    }

    /// <summary>
    /// A fitted polynomial, held as coefficients in s = (x - Center) / Scale, ascending.
    /// </summary>
    public sealed class barycentricinterpolant
    {
        internal double[] Coefficients;
        internal double Center;
        internal double Scale;
    }

    /// <summary>
    /// Report of <see cref="polynomialfit"/>.
    /// </summary>
    public sealed class polynomialfitreport
    {
        /// <summary>Root mean square error, sqrt(RSS / N).</summary>
        public double rmserror;
    }

    /// <summary>
    /// Report of the logistic fits.
    /// </summary>
    public sealed class lsfitreport
    {
        /// <summary>Coefficient of determination, 1 - RSS / TSS.</summary>
        public double r2;

        /// <summary>Root mean square error, sqrt(RSS / N).</summary>
        public double rmserror;
    }

    /// <summary>
    /// Least-squares polynomial with m basis functions (degree m - 1); info = 1 on success, -4 when the solution is not finite.
    /// </summary>
    public static void polynomialfit(double[] x, double[] y, int m, out int info, out barycentricinterpolant p, out polynomialfitreport rep)
    {
        if (x == null || y == null || x.Length == 0 || x.Length != y.Length || m < 1)
        {
            throw new ArgumentException("polynomialfit: invalid arguments.");
        }

        CheckFinite(x, y, x.Length);
        double min = x.Min();
        double max = x.Max();
        double center = (max + min) / 2;
        double scale = max > min ? (max - min) / 2 : 1.0;
        double[] s = x.Select(v => (v - center) / scale).ToArray();

        double[] a = Fit.Polynomial(s, y, m - 1, DirectRegressionMethod.QR);
        p = new barycentricinterpolant { Coefficients = a, Center = center, Scale = scale };
        rep = new polynomialfitreport();
        if (a.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
        {
            info = -4;
            rep.rmserror = double.NaN;
            return;
        }

        double rss = 0;
        for (int i = 0; i < s.Length; i++)
        {
            double r = Polynomial.Evaluate(s[i], a) - y[i];
            rss += r * r;
        }

        info = 1;
        rep.rmserror = Math.Sqrt(rss / s.Length);
    }

    /// <summary>
    /// Power-basis coefficients of a fitted polynomial, ascending: a[0] + a[1]·x + ….
    /// </summary>
    public static void polynomialbar2pow(barycentricinterpolant p, out double[] a)
    {
        // Horner in the polynomial ring: q(x) = q(x)·(x - center)/scale + c_k, from the top coefficient down.
        double[] c = p.Coefficients;
        a = new double[c.Length];
        a[0] = c[c.Length - 1];
        for (int k = c.Length - 2, deg = 0; k >= 0; k--, deg++)
        {
            for (int j = deg + 1; j >= 0; j--)
            {
                double shifted = j > 0 ? a[j - 1] / p.Scale : 0.0;
                a[j] = shifted - a[j] * p.Center / p.Scale;
            }

            a[0] += c[k];
        }
    }

    /// <summary>
    /// Piecewise-linear spline through the points.
    /// </summary>
    public static void spline1dbuildlinear(double[] x, double[] y, out spline1dinterpolant c)
    {
        SortedNodes(x, y, x == null ? 0 : x.Length, out double[] xs, out double[] ys);
        var table = new double[xs.Length - 1, 6];
        for (int i = 0; i < xs.Length - 1; i++)
        {
            table[i, 0] = xs[i];
            table[i, 1] = xs[i + 1];
            table[i, 2] = ys[i];
            table[i, 3] = (ys[i + 1] - ys[i]) / (xs[i + 1] - xs[i]);
        }

        c = new spline1dinterpolant { N = xs.Length, Table = table, Curve = LinearSpline.InterpolateSorted(xs, ys) };
    }

    /// <summary>
    /// Cubic spline through the first n points; boundary types 0 = parabolically terminated, 1 = first derivative, 2 = second derivative.
    /// </summary>
    public static void spline1dbuildcubic(double[] x, double[] y, int n, int boundltype, double boundl, int boundrtype, double boundr, out spline1dinterpolant c)
    {
        SortedNodes(x, y, n, out double[] xs, out double[] ys);
        CubicSpline spline = CubicSpline.InterpolateBoundariesSorted(xs, ys, Boundary(boundltype), boundl, Boundary(boundrtype), boundr);
        c = FromCubic(xs, ys, spline);
    }

    /// <summary>
    /// Cubic spline through all points with parabolically terminated ends.
    /// </summary>
    public static void spline1dbuildcubic(double[] x, double[] y, out spline1dinterpolant c)
    {
        spline1dbuildcubic(x, y, x == null ? 0 : x.Length, 0, 0.0, 0, 0.0, out c);
    }

    /// <summary>
    /// Akima spline; with four points or fewer, the parabolically terminated cubic spline.
    /// </summary>
    public static void spline1dbuildakima(double[] x, double[] y, out spline1dinterpolant c)
    {
        SortedNodes(x, y, x == null ? 0 : x.Length, out double[] xs, out double[] ys);
        if (xs.Length <= 4)
        {
            spline1dbuildcubic(xs, ys, out c);
            return;
        }

        c = FromCubic(xs, ys, CubicSpline.InterpolateAkimaSorted(xs, ys));
    }

    /// <summary>
    /// Value of the spline at x; outside the nodes the end pieces are extended.
    /// </summary>
    public static double spline1dcalc(spline1dinterpolant c, double x)
    {
        return c.Curve.Interpolate(x);
    }

    /// <summary>
    /// Number of nodes and the table double[n - 1, 6], row i = {x_i, x_(i+1), c0, c1, c2, c3} with S = c0 + c1·t + c2·t² + c3·t³, t = x - x_i.
    /// </summary>
    public static void spline1dunpack(spline1dinterpolant c, out int n, out double[,] tbl)
    {
        if (c == null)
        {
            throw new ArgumentNullException(nameof(c));
        }

        n = c.N;
        tbl = (double[,])c.Table.Clone();
    }

    /// <summary>
    /// 4PL fit F(x) = D + (A - D) / (1 + (x/C)^B), B &gt; 0, C &gt; 0, on the first n points (x ≥ 0).
    /// </summary>
    public static void logisticfit4(double[] x, double[] y, int n, out double a, out double b, out double c, out double d, out lsfitreport rep)
    {
        logisticfit4ec(x, y, n, double.NaN, double.NaN, out a, out b, out c, out d, out rep);
    }

    /// <summary>
    /// 4PL fit with A (value at x = 0) fixed to cnstrleft and/or D (value at x → ∞) fixed to cnstrright; NaN leaves it free.
    /// </summary>
    public static void logisticfit4ec(double[] x, double[] y, int n, double cnstrleft, double cnstrright, out double a, out double b, out double c, out double d, out lsfitreport rep)
    {
        if (double.IsInfinity(cnstrleft) || double.IsInfinity(cnstrright))
        {
            throw new ArgumentException("logisticfit4ec: infinite constraint.");
        }

        var data = new LogisticData(x, y, n);
        double[] p = data.Fit4(cnstrleft, cnstrright);
        a = p[0];
        b = p[1];
        c = p[2];
        d = p[3];
        rep = data.Report(p);
    }

    /// <summary>
    /// 5PL fit F(x) = D + (A - D) / (1 + (x/C)^B)^G, B of either sign, C &gt; 0, G &gt; 0, on the first n points (x ≥ 0).
    /// </summary>
    public static void logisticfit5(double[] x, double[] y, int n, out double a, out double b, out double c, out double d, out double g, out lsfitreport rep)
    {
        var data = new LogisticData(x, y, n);
        double[] p = data.Fit5();
        a = p[0];
        b = p[1];
        c = p[2];
        d = p[3];
        g = p[4];
        rep = data.Report(p);
    }

    private static void CheckFinite(double[] x, double[] y, int n)
    {
        for (int i = 0; i < n; i++)
        {
            if (!double.IsFinite(x[i]) || !double.IsFinite(y[i]))
            {
                throw new ArgumentException("Non-finite input value.");
            }
        }
    }

    private static void SortedNodes(double[] x, double[] y, int n, out double[] xs, out double[] ys)
    {
        if (x == null || y == null || n < 2 || n > x.Length || n > y.Length)
        {
            throw new ArgumentException("Spline needs at least two points.");
        }

        CheckFinite(x, y, n);
        xs = x.Take(n).ToArray();
        ys = y.Take(n).ToArray();
        Array.Sort(xs, ys);
        for (int i = 1; i < n; i++)
        {
            if (xs[i] == xs[i - 1])
            {
                throw new ArgumentException("Spline nodes must have distinct x values.");
            }
        }
    }

    private static SplineBoundaryCondition Boundary(int type)
    {
        switch (type)
        {
            case 0: return SplineBoundaryCondition.ParabolicallyTerminated;
            case 1: return SplineBoundaryCondition.FirstDerivative;
            case 2: return SplineBoundaryCondition.SecondDerivative;
            default: throw new ArgumentException("Unsupported spline boundary type " + type + ".");
        }
    }

    private static spline1dinterpolant FromCubic(double[] xs, double[] ys, CubicSpline spline)
    {
        // MathNet keeps its coefficients private; rebuild each piece as a Hermite cubic from the node slopes.
        int n = xs.Length;
        double[] slope = xs.Select(spline.Differentiate).ToArray();
        var table = new double[n - 1, 6];
        for (int i = 0; i < n - 1; i++)
        {
            double h = xs[i + 1] - xs[i];
            double dy = ys[i + 1] - ys[i];
            table[i, 0] = xs[i];
            table[i, 1] = xs[i + 1];
            table[i, 2] = ys[i];
            table[i, 3] = slope[i];
            table[i, 4] = (3 * dy - (2 * slope[i] + slope[i + 1]) * h) / (h * h);
            table[i, 5] = ((slope[i] + slope[i + 1]) * h - 2 * dy) / (h * h * h);
        }

        return new spline1dinterpolant { N = n, Table = table, Curve = spline };
    }

    /// <summary>
    /// The points of a logistic fit, sorted by x, and the Levenberg-Marquardt runs on them.
    /// </summary>
    private sealed class LogisticData
    {
        private readonly double[] _x;
        private readonly double[] _y;
        private readonly double _low;
        private readonly double _high;
        private readonly double _lnCMin;
        private readonly double _lnCMax;

        public LogisticData(double[] x, double[] y, int n)
        {
            if (x == null || y == null || n < 1 || n > x.Length || n > y.Length)
            {
                throw new ArgumentException("Logistic fit: invalid arguments.");
            }

            CheckFinite(x, y, n);
            _x = x.Take(n).ToArray();
            _y = y.Take(n).ToArray();
            if (_x.Any(v => v < 0))
            {
                throw new ArgumentException("Logistic fit: x must not be negative.");
            }

            Array.Sort(_x, _y);
            double[] positive = _x.Where(v => v > 0).ToArray();
            if (positive.Length == 0)
            {
                throw new ArgumentException("Logistic fit: no positive x.");
            }

            double span = _y.Max() - _y.Min();
            span = span > 0 ? span : Math.Max(Math.Abs(_y.Max()), 1.0);
            _low = _y.Min() - 1000 * span;
            _high = _y.Max() + 1000 * span;
            _lnCMin = Math.Log(positive.First()) - Math.Log(1e6);
            _lnCMax = Math.Log(positive.Last()) + Math.Log(1e6);
        }

        public double[] Fit4(double fixedA, double fixedD)
        {
            bool fixA = !double.IsNaN(fixedA);
            bool fixD = !double.IsNaN(fixedD);
            double a0 = fixA ? fixedA : _y.Where((v, i) => _x[i] == _x[0]).Average();
            double d0 = fixD ? fixedD : _y.Where((v, i) => _x[i] == _x[_x.Length - 1]).Average();
            double low = Math.Min(_low, Math.Min(a0, d0) - 1);
            double high = Math.Max(_high, Math.Max(a0, d0) + 1);
            double[] positive = _x.Where(v => v > 0).ToArray();

            // Parameters {A, ln B, ln C, D}; starts with C at the x quartiles and B in {0.5, 1, 2}.
            double[] best = null;
            double bestRss = double.PositiveInfinity;
            foreach (double q in new[] { 0.25, 0.5, 0.75 })
            {
                double c0 = positive[(int)Math.Round(q * (positive.Length - 1))];
                foreach (double b0 in new[] { 0.5, 1.0, 2.0 })
                {
                    double[] p = Minimize(
                        (v, x) => v[3] + (v[0] - v[3]) / (1 + Math.Pow(x / Math.Exp(v[2]), Math.Exp(v[1]))),
                        new[] { a0, Math.Log(b0), Math.Log(c0), d0 },
                        new[] { low, Math.Log(1e-3), _lnCMin, low },
                        new[] { high, Math.Log(1e3), _lnCMax, high },
                        new[] { fixA, false, false, fixD });
                    if (p == null)
                    {
                        continue;
                    }

                    double[] candidate = { fixA ? fixedA : p[0], Math.Exp(p[1]), Math.Exp(p[2]), fixD ? fixedD : p[3] };
                    double rss = Rss(candidate);
                    if (rss < bestRss)
                    {
                        bestRss = rss;
                        best = candidate;
                    }
                }
            }

            return best ?? throw new InvalidOperationException("4PL fit failed.");
        }

        public double[] Fit5()
        {
            // Start from the best 4PL with G = 1 and from its mirror image, which is the same curve at G = 1.
            double[] p4 = Fit4(double.NaN, double.NaN);
            double[] best = null;
            double bestRss = double.PositiveInfinity;
            foreach (double[] s in new[] { new[] { p4[0], p4[1], p4[3] }, new[] { p4[3], -p4[1], p4[0] } })
            {
                double low = Math.Min(_low, Math.Min(s[0], s[2]) - 1);
                double high = Math.Max(_high, Math.Max(s[0], s[2]) + 1);
                double[] p = Minimize(
                    (v, x) => v[3] + (v[0] - v[3]) / Math.Pow(1 + Math.Pow(x / Math.Exp(v[2]), v[1]), Math.Exp(v[4])),
                    new[] { s[0], s[1], Math.Log(p4[2]), s[2], 0.0 },
                    new[] { low, -1e3, _lnCMin, low, Math.Log(0.1) },
                    new[] { high, 1e3, _lnCMax, high, Math.Log(10) },
                    null);
                if (p == null)
                {
                    continue;
                }

                double[] candidate = { p[0], p[1], Math.Exp(p[2]), p[3], Math.Exp(p[4]) };
                double rss = Rss(candidate);
                if (rss < bestRss)
                {
                    bestRss = rss;
                    best = candidate;
                }
            }

            return best ?? throw new InvalidOperationException("5PL fit failed.");
        }

        public lsfitreport Report(double[] p)
        {
            double rss = Rss(p);
            double mean = _y.Average();
            double tss = _y.Sum(v => (v - mean) * (v - mean));
            return new lsfitreport
            {
                r2 = tss > 0 ? 1 - rss / tss : (rss == 0 ? 1.0 : double.NaN),
                rmserror = Math.Sqrt(rss / _y.Length),
            };
        }

        private static double Value(double[] p, double x)
        {
            double g = p.Length > 4 ? p[4] : 1.0;
            return p[3] + (p[0] - p[3]) / Math.Pow(1 + Math.Pow(x / p[2], p[1]), g);
        }

        private double Rss(double[] p)
        {
            double rss = 0;
            for (int i = 0; i < _x.Length; i++)
            {
                double r = Value(p, _x[i]) - _y[i];
                rss += r * r;
            }

            return double.IsNaN(rss) ? double.PositiveInfinity : rss;
        }

        private double[] Minimize(Func<Vector<double>, double, double> model, double[] start, double[] lower, double[] upper, bool[] isFixed)
        {
            for (int i = 0; i < start.Length; i++)
            {
                start[i] = Math.Min(Math.Max(start[i], lower[i]), upper[i]);
            }

            try
            {
                IObjectiveModel objective = ObjectiveFunction.NonlinearModel(
                    model, Vector<double>.Build.DenseOfArray(_x), Vector<double>.Build.DenseOfArray(_y));
                var minimizer = new LevenbergMarquardtMinimizer(maximumIterations: 1000);
                NonlinearMinimizationResult result = minimizer.FindMinimum(objective, start, lower, upper, null, isFixed);
                double[] p = result.MinimizingPoint.ToArray();
                return p.All(double.IsFinite) ? p : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
