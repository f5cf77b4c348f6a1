/*
 * Logistic curve fits of the form d + (a - d) / (1 + (x/c)^b), solved with ALGLIB's logisticfit4,
 * logisticfit4ec or logisticfit5 on the transformed data. After fitting, the four-parameter
 * variants reorder Coefficients so index 0 holds the lower asymptote and index 3 the upper,
 * negating b to keep the same curve, and their lookups and range checks rely on that order.
 * GetYGivenX evaluates the subclass's Function, and each GetXGivenY inverts that formula in closed
 * form, returning infinity when the answer falls outside the data's x range. CustomLogisticFit can
 * hold either asymptote fixed, FourParameterLogisticFit fits all four, and
 * FiveParameterLogisticFit adds an exponent g on the denominator.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public abstract class LogisticFit : CurveFit
    {
        private alglib.lsfitreport _fitReport;
        /// <summary>
        /// Three points is the minimum ValidateCurveFitInput enforces for every logistic subclass;
        /// the subclasses allocate Coefficients.
        /// </summary>
        public LogisticFit(double[] xValues, double[] yValues)
            : base(xValues, yValues)
        {
            NumberOfNeededDatapoints = 3;
        }

        /// <summary>
        /// Used as is by FourParameterLogisticFit. A fit whose curve is flagged as having multiple
        /// roots returns false, though IsFitOK stays true and the coefficients are kept.
        /// </summary>
        public override bool FitIt()
        {
            if (!InitializeFit())
            {
                return false;
            }

            var a = default(double);
            var b = default(double);
            var c = default(double);
            var d = default(double);

            try
            {
                // Runs on XValues and YValues already in the transformed space. Swapping a and d
                // while negating b gives the same curve, since a + (d - a) / (1 + (x/c)^-b)
                // simplifies to d + (a - d) / (1 + (x/c)^b); after the reorder Coefficients[0] is
                // never above Coefficients[3].
                alglib.logisticfit4(XValues, YValues, XValues.Length, out a, out b, out c, out d, out _fitReport);

                // Reorder coefficients to what we expect at CurveFitDescription.Function
                // The lines don't have to be sorted by x, could be decreasing with an inverted y asymptotes
                Coefficients = a < d ?
                      new[] { a, b, c, d }
                    : new[] { d, -b, c, a };

                // R squared and RMSE are taken from the ALGLIB report rather than from
                // ComputeRSquared.
                RSquared = _fitReport.r2;
                RMSE = _fitReport.rmserror;
                State.IsFitOK = true;
            }
            catch (Exception)
            {
                // Coefficients keeps its previous value because it is only assigned after the
                // library call returns.
                State.AddError(CurveFitError.UnHandledError);
                State.IsFitOK = false;
                return false;
            }

            // Checked only after a successful fit; a horizontal curve makes FitIt return false
            // even though IsFitOK is true.
            State.HasMultipleRoots = CheckForMultipleRoots();
            if (State.HasMultipleRoots)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// x is transformed first, so validation and Function both work in the fitted X space, and
        /// the result is mapped back to the raw Y axis. With validateX false an x outside the data
        /// range is still evaluated. A raw x the transform cannot take becomes NaN and, with
        /// validation on, throws ArgumentException.
        /// </summary>
        public override double GetYGivenX(double x, bool validateX = true)
        {
            x = ApplyXTransformation(x);

            if (validateX)
            {
                if (!ValidateInterpolationXInput(x))
                {
                    return double.NaN;
                }
            }

            var y = double.NaN;
            // Function writes its result through the ref parameter; the object argument is not
            // read by the overrides shown.
            Function(Coefficients, new[] { x }, ref y, new object());
            return ReverseYTransformation(y);
        }
        /// <summary>
        /// Relies on the reordered coefficients, with Coefficients[0] as the lower asymptote and
        /// Coefficients[3] as the upper. A y on or beyond an asymptote has no finite x, so the sign
        /// of the returned infinity tells which end of the curve it lies past: for an increasing
        /// fit y at or above the upper asymptote gives +infinity and y at or below the lower gives
        /// -infinity, and a decreasing fit swaps them. Example: asymptotes 0 and 10, increasing
        /// data, y = 12 returns +infinity.
        /// </summary>
        protected override double ValidateInterpolationYInput(double y)
        {
            if (double.IsInfinity(y) || double.IsNaN(y))
            {
                return double.NaN;
            }

            if (!State.IsFitComputed)
            {
                return double.NaN;
            }

            if (!State.IsFitOK)
            {
                return double.NaN;
            }

            // Curves whose first and last y are equal have no single direction, so no x can be
            // picked from them.
            if (FitCurveSlope == Slope.InitialOrFinalDecreasing || FitCurveSlope == Slope.Horizontal)
            {
                return double.NaN;
            }

            if (y >= Coefficients[3])
            {
                if (FitCurveSlope == Slope.Increasing)
                {
                    return double.PositiveInfinity;
                }

                if (FitCurveSlope == Slope.Decreasing)
                {
                    return double.NegativeInfinity;
                }
            }
            else if (y <= Coefficients[0])
            {
                if (FitCurveSlope == Slope.Increasing)
                {
                    return double.NegativeInfinity;
                }
                if (FitCurveSlope == Slope.Decreasing)
                {
                    return double.PositiveInfinity;
                }
            }
            return 1;
        }

        /// <summary>
        /// Fits a straight line through the current, already transformed XValues and YValues and
        /// returns 1, 0 or -1 for the sign of its slope, or 99 when the line fit fails. The
        /// temporary fit shares these arrays but uses linear axes by default, so its InitializeFit
        /// leaves them unchanged.
        /// </summary>
        protected int EvaluateSlope()
        {
            var tempFit = new LinearRegressionFit(XValues, YValues);
            tempFit.FitIt();
            if (tempFit.IsFitOK)
            {
                if (tempFit.Slope == 0.0)
                {
                    return 0;
                }

                return tempFit.Slope > 0 ? 1 : (-1);
            }

            return 99; // bad
        }

        /// <summary>
        /// Evaluates the model at x[0] in the fitted space and writes the value to f.
        /// </summary>
        protected abstract void Function(double[] coeffs, double[] x, ref double f, object obj);
    }

    // f(x) = d + ((a-d) / (1 + (x/c)^b)), a and d optionally fixed
    public class CustomLogisticFit : LogisticFit
    {
        private alglib.lsfitreport _fitReport;
        /// <summary>
        /// A NaN for lower or upper leaves that asymptote free; any other value is held fixed
        /// during the fit and in Function. Values are given on the raw Y axis.
        /// </summary>
        public CustomLogisticFit(
            double[] xValues,
            double[] yValues,
            double lower,
            double upper)
            : base(xValues, yValues)
        {
            Coefficients = new double[4];
            NumberOfCoefficients = 4;
            FixedLowerAsymptote = lower;
            FixedUpperAsymptote = upper;
        }
        public double FixedLowerAsymptote { get; private set; }

        public double FixedUpperAsymptote { get; private set; }

        public bool HasFixedLowerAsymptote
        {
            get
            {
                return !Double.IsNaN(FixedLowerAsymptote);
            }
        }

        public bool HasFixedUpperAsymptote
        {
            get
            {
                return !Double.IsNaN(FixedUpperAsymptote);
            }
        }

        /// <summary>
        /// The fixed asymptotes are converted into the fitted Y space before fitting and the
        /// properties are overwritten, so afterwards they hold transformed values.
        /// </summary>
        public override bool FitIt()
        {

            if (!InitializeFit())
            {
                return false;
            }

            double coeffA = default;
            double coeffB = default;
            double coeffC = default;
            double coeffD = default;

            // Log example: lower 1 and upper 100 become 0 and 2.
            if (YAxisTransformation == ScaleType.Log) // log / linear
            {
                FixedLowerAsymptote = Math.Log10(FixedLowerAsymptote);
                FixedUpperAsymptote = Math.Log10(FixedUpperAsymptote);
            }
            else if (YAxisTransformation == ScaleType.Inverse) // linear / inverse
            {
                // Reciprocals reverse the order of positive values, so the two are swapped to keep
                // lower below upper. Example: lower 2 and upper 10 become 0.5 and 0.1, then swap
                // to 0.1 and 0.5.
                FixedLowerAsymptote = 1 / FixedLowerAsymptote;
                FixedUpperAsymptote = 1 / FixedUpperAsymptote;
                var tempYAxisValue = FixedLowerAsymptote;
                FixedLowerAsymptote = FixedUpperAsymptote;
                FixedUpperAsymptote = tempYAxisValue;
            }

            // Comparisons with NaN are false, so a free asymptote never raises this error.
            if (FixedLowerAsymptote > FixedUpperAsymptote)
            {
                State.AddError(CurveFitError.InvalidYAxisAsymptotes);
                return false;
            }

            try
            {
                // Only a negative line slope counts as decreasing; a zero slope (0) or a failed
                // line fit (99) is treated as increasing.
                var incSlope = EvaluateSlope() < 0 ? 0 : 1;
                double a;
                double d;
                // For increasing data the model's a, the value reached as x/c nears 0 with b
                // positive, is the lower asymptote; for decreasing data it is the upper one, so
                // the fixed values are handed to ALGLIB in that order.
                if (incSlope == 1)
                {
                    a = FixedLowerAsymptote;
                    d = FixedUpperAsymptote;
                }
                else
                {
                    a = FixedUpperAsymptote;
                    d = FixedLowerAsymptote;
                }
                // With neither asymptote fixed this is the same unconstrained fit as in
                // LogisticFit; otherwise logisticfit4ec receives a and d, one of which may still
                // be NaN.
                if (!HasFixedLowerAsymptote && !HasFixedUpperAsymptote)
                {
                    alglib.logisticfit4(XValues, YValues, XValues.Length,
                                        out coeffA, out coeffB, out coeffC, out coeffD,
                                        out _fitReport);

                }
                else
                {
                    alglib.logisticfit4ec(XValues, YValues, XValues.Length,
                                          a, d,
                                          out coeffA, out coeffB, out coeffC, out coeffD,
                                          out _fitReport);
                }

                // Reorder coefficients to what we expect at CurveFitDescription.Function
                // The lines don't have to be sorted by x, could be decreasing with an inverted y asymptotes
                Coefficients = incSlope == 1 ?
                    new[] { coeffA, coeffB, coeffC, coeffD }
                    : new[] { coeffD, -coeffB, coeffC, coeffA };

                RSquared = _fitReport.r2;
                RMSE = _fitReport.rmserror;
                State.IsFitOK = true;
            }
            catch (Exception)
            {
                State.AddError(CurveFitError.UnHandledError);
                State.IsFitOK = false;
                return false;
            }

            State.HasMultipleRoots = CheckForMultipleRoots();
            if (State.HasMultipleRoots)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inverts the model: from y = d + (a - d) / (1 + (x/c)^b) it follows that x = c * ((a - d)
        /// / (y - d) - 1)^(1/b), with the lower asymptote as a and the upper as d. Example: a = 0,
        /// d = 10, c = 5, b = 1 and y = 5 give term1 = 1 and x = 5. y is transformed first and the
        /// range checks use the transformed MinX and MaxX.
        /// </summary>
        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            y = ApplyYTransformation(y);

            // Fixed asymptotes, already transformed by FitIt, take precedence over the fitted
            // coefficients.
            var upperAsym = HasFixedUpperAsymptote ? FixedUpperAsymptote : Coefficients[3];
            var lowerAsym = HasFixedLowerAsymptote ? FixedLowerAsymptote : Coefficients[0];
            var yIsValid = ValidateInterpolationYInput(y);
            if (yIsValid != 1)
            {
                return yIsValid;
            }

            var term1 = ((lowerAsym - upperAsym) / (y - upperAsym)) - 1.0;
            var x = Coefficients[2] * Math.Pow(term1, (1.0 / Coefficients[1]));

            // if calculated x is out of range, decide if coming out higher or lower than the minimum
            if (x > MaxX)
            {
                return double.PositiveInfinity;
            }

            if (x < MinX)
            {
                return double.NegativeInfinity;
            }
            // A negative raw x is returned as -infinity unless allowNegativeX is set; on a log X
            // axis the reversed value is always positive.
            x = ReverseXTransformation(x);
            if (x < 0 && allowNegativeX == false)
            {
                return double.NegativeInfinity;
            }
            return x;
        }

        /// <summary>
        /// The fixed asymptotes are used whenever present, so they apply regardless of the stored
        /// coefficients.
        /// </summary>
        protected override void Function(double[] coeffs, double[] x, ref double f, object obj)
        {
            var a = HasFixedLowerAsymptote ? FixedLowerAsymptote : coeffs[0];
            var d = HasFixedUpperAsymptote ? FixedUpperAsymptote : coeffs[3];
            var diff = a - d;
            var term1 = 1.0 + Math.Pow(x[0] / coeffs[2], coeffs[1]);

            f = d + diff / term1;
        }
    }

    // f(x) = d + ((a-d) / (1 + (x/c)^b))
    public class FourParameterLogisticFit : LogisticFit
    {
        /// <summary>
        /// Fitting is inherited from LogisticFit; this class supplies the formula and its inverse.
        /// </summary>
        public FourParameterLogisticFit(
            double[] xValues,
            double[] yValues)
            : base(xValues, yValues)
        {
            Coefficients = new double[4];
            NumberOfCoefficients = 4;
        }

        /// <summary>
        /// Same inversion as the custom fit but with the fitted Coefficients[0] and [3] as a and d.
        /// Example: a = 0, d = 10, c = 5, b = 1 and y = 2 give term1 = (-10) / (-8) - 1 = 0.25 and
        /// x = 1.25.
        /// </summary>
        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            y = ApplyYTransformation(y);

            var isYValid = ValidateInterpolationYInput(y);
            if (isYValid != 1)
            {
                return isYValid;
            }

            var term1 = ((Coefficients[0] - Coefficients[3]) / (y - Coefficients[3])) - 1;
            var x = Coefficients[2] * Math.Pow(term1, 1 / Coefficients[1]);

            // if calculated x is out of range, decide if coming out higher or lower than the minimum
            if (x > MaxX)
            {
                return double.PositiveInfinity;
            }

            if (x < MinX)
            {
                return double.NegativeInfinity;
            }

            // On a log or inverse X axis every in-range result returns NaN here, so only a linear
            // X axis yields an x.
            if (XAxisTransformation == ScaleType.Log || XAxisTransformation == ScaleType.Inverse)
            {
                return double.NaN;
            }

            x = ReverseXTransformation(x);
            if (x < 0 && allowNegativeX == false)
            {
                return double.NegativeInfinity;
            }

            return x;
        }

        /// <summary>
        /// Four-parameter form with a at index 0, b at 1, c at 2 and d at 3.
        /// </summary>
        protected override void Function(double[] coeffs, double[] x, ref double f, object obj)
        {
            var diff = coeffs[0] - coeffs[3];
            var term1 = 1.0 + Math.Pow(x[0] / coeffs[2], coeffs[1]);

            f = coeffs[3] + diff / term1;
        }
    }

    // f(x) = d + ((a - d) / (1 + (x/c)^b)^g)
    public class FiveParameterLogisticFit : LogisticFit
    {
        private alglib.lsfitreport _fitReport;
        /// <summary>
        /// Five coefficients, with index 4 holding the exponent g.
        /// </summary>
        public FiveParameterLogisticFit(
        double[] xValues,
        double[] yValues)
        : base(xValues, yValues)
        {
            Coefficients = new double[5];
            NumberOfCoefficients = 5;
        }

        public override bool FitIt()
        {
            if (!InitializeFit())
            {
                return false;
            }

            var coeffA = default(double);
            var coeffB = default(double);
            var coeffC = default(double);
            var coeffD = default(double);
            var coeffG = default(double);

            try
            {
                alglib.logisticfit5(XValues, YValues, XValues.Length,
                                    out coeffA, out coeffB, out coeffC, out coeffD, out coeffG,
                                    out _fitReport);

                // Kept in library order without the reordering the four-parameter fits use, so
                // either index 0 or 3 may hold the larger asymptote.
                Coefficients = new[] { coeffA, coeffB, coeffC, coeffD, coeffG };
                State.IsFitOK = true;
                RSquared = _fitReport.r2;
                RMSE = _fitReport.rmserror;
            }
            catch (Exception)
            {
                State.AddError(CurveFitError.UnHandledError);
                State.IsFitOK = false;
                return false;
            }

            State.HasMultipleRoots = CheckForMultipleRoots();
            if (State.HasMultipleRoots)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inverse of the five-parameter form: (a - d) / (y - d) = (1 + (x/c)^b)^g, so x = c * (((a
        /// - d) / (y - d))^(1/g) - 1)^(1/b). Example: a = 0, d = 10, c = 5, b = 1, g = 1 and y = 5
        /// give term1 = 2 and x = 5.
        /// </summary>
        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            y = ApplyYTransformation(y);

            var isYValid = ValidateInterpolationYInput(y);
            if (isYValid != 1)
            {
                return isYValid;
            }

            var term1 = (Coefficients[0] - Coefficients[3]) / (y - Coefficients[3]);
            var x = Coefficients[2] * Math.Pow(Math.Pow(term1, 1 / Coefficients[4]) - 1, 1 / Coefficients[1]);

            // if calculated x is out of range, decide if coming out higher or lower than the minimum
            if (x > MaxX)
            {
                return double.PositiveInfinity;
            }

            if (x < MinX)
            {
                return double.NegativeInfinity;
            }

            x = ReverseXTransformation(x);
            if (x < 0 && allowNegativeX == false)
            {
                return double.NegativeInfinity;
            }
            return x;
        }

        /// <summary>
        /// Takes the smaller of Coefficients[0] and [3] as min and the larger as max, since this
        /// fit leaves them in library order. The sign of the infinity does not depend on slope
        /// here: y at or above max gives +infinity and y at or below min gives -infinity. Example:
        /// a = 10, d = 0 gives min 0 and max 10.
        /// </summary>
        protected override double ValidateInterpolationYInput(double y)
        {
            if (double.IsInfinity(y) || double.IsNaN(y))
            {
                return double.NaN;
            }

            if (!State.IsFitComputed)
            {
                return double.NaN;
            }

            if (!State.IsFitOK)
            {
                return double.NaN;
            }

            var max = Coefficients[3];
            var min = Coefficients[0];
            if (Coefficients[0] > Coefficients[3])
            {
                min = Coefficients[3];
                max = Coefficients[0];
            }

            if (y >= max)
            {
                return double.PositiveInfinity;
            }
            if (y <= min)
            {
                return double.NegativeInfinity;
            }
            return 1;
        }

        /// <summary>
        /// The four-parameter denominator raised to coeffs[4].
        /// </summary>
        protected override void Function(double[] coeffs, double[] x, ref double f, object obj)
        {
            var diff = coeffs[0] - coeffs[3];
            var term1 = Math.Pow(1.0 + Math.Pow(x[0] / coeffs[2], coeffs[1]), coeffs[4]);

            f = coeffs[3] + diff / term1;
        }
    }
}
