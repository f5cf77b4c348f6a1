/*
 * Polynomial fits in the transformed space: PolynomialFit runs ALGLIB's least-squares
 * polynomialfit and converts the result to power-basis coefficients with Coefficients[0] as the
 * constant term, while the degree subclasses only set the degree and minimum point count.
 * GetYGivenX evaluates the polynomial, and GetXGivenY finds roots of p(x) - y and keeps the first
 * one inside the data's x range, refusing when FitIt flagged multiple roots. LinearRegressionFit
 * can instead force the line through the origin with a closed-form slope, and can allow
 * extrapolation, which CurveFit.ValidateInterpolationXInput also honours.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    // f(x) = a + bx
    public class LinearRegressionFit : PolynomialFit
    {
        private bool _forceThroughOrigin;
        /// <summary>
        /// Coefficients is only assigned by FitIt, so Slope and YIntercept need a completed fit.
        /// </summary>
        public LinearRegressionFit(
             double[] xValues,
             double[] yValues,
             bool forceThruOrigin = false)
             : base(xValues, yValues, 1)
        {
            _forceThroughOrigin = forceThruOrigin;
            NumberOfNeededDatapoints = 2;
        }
        public double Slope
        {
            get
            {
                return Coefficients[1];
            }
        }
        public double YIntercept
        {
            get
            {
                return Coefficients[0];
            }
        }
        /// <summary>
        /// When true, both GetXGivenY and the base x validation skip the [MinX, MaxX] range check.
        /// </summary>
        public bool IsExtrapolate { get; set; }
        /// <summary>
        /// With forceThruOrigin the line is y = b x with b = Σxy / Σxx, the least-squares slope for
        /// a zero intercept. Example: points (1, 2) and (2, 4) give Σxy = 10, Σxx = 5 and slope 2.
        /// RSquared and RMSE are left NaN in this case, and no multiple-roots check is run.
        /// </summary>
        public override bool FitIt()
        {
            if (!_forceThroughOrigin)
            {
                return base.FitIt();
            }

            if (!InitializeFit())
            {
                return false;
            }

            var sumXY = 0.0;
            var xSquared = 0.0;
            var sumXX = 0.0;

            for (var i = 0; i < XValues.Length; i++)
            {
                var y = YValues[i];
                var x = XValues[i];

                sumXY += x * y;
                xSquared = x * x;
                sumXX += xSquared;
            }

            // Σxx is zero only when every x is zero, which leaves the slope undefined.
            if (sumXX == 0)
            {
                State.AddError(CurveFitError.UnHandledError);
                State.IsFitOK = false;
                return false;
            }

            State.IsFitOK = true;
            Coefficients = new[] { 0.0, sumXY / sumXX };
            RSquared = double.NaN;
            RMSE = double.NaN;
            return State.IsFitOK;
        }
        /// <summary>
        /// Solves y = a + b x as x = (y - a) / b on transformed values. Example: intercept 1, slope
        /// 2 and y = 5 give x = 2. A zero slope gives NaN, which passes the range and sign tests
        /// unchanged because comparisons with NaN are false. Unlike PolynomialFit, it does not
        /// consult HasMultipleRoots.
        /// </summary>
        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            y = ApplyYTransformation(y);

            var isYValid = ValidateInterpolationYInput(y);
            if (isYValid != 1)
            {
                return isYValid;
            }

            double x;
            if (Slope == 0)
            {
                x = double.NaN;
            }
            else
            {
                x = (y - YIntercept) / Slope;
            }

            if (IsExtrapolate == false)
            {
                if (x > MaxX)
                {
                    return double.PositiveInfinity;
                }

                if (x < MinX)
                {
                    return double.NegativeInfinity;
                }
            }

            x = ReverseXTransformation(x);
            if (x < 0 && allowNegativeX == false)
            {
                return double.NegativeInfinity;
            }

            return x;
        }
        /// <summary>
        /// Delegates to PolynomialFit, which for degree 1 flags only a horizontal fit.
        /// </summary>
        protected override bool CheckForMultipleRoots()
        {
            return base.CheckForMultipleRoots();
        }
    }

    // f(x) = a + bx + cx*x
    public class QuadraticPolynomialFit : PolynomialFit
    {
        public QuadraticPolynomialFit(
            double[] xValues,
            double[] yValues)
            : base(xValues, yValues, 2)
        {
            NumberOfNeededDatapoints = 3;
        }
    }

    // f(x) = a + bx + cx*x + dx*x*x
    public class CubicPolynomialFit : PolynomialFit
    {
        public CubicPolynomialFit(
            double[] xValues,
            double[] yValues)
            : base(xValues, yValues, 3)
        {
            NumberOfNeededDatapoints = 4;
        }
    }

    // f(x) = a + bx + cx*x + dx*x*x + ex*x*x*x
    public class QuarticPolynomialFit : PolynomialFit
    {
        public QuarticPolynomialFit(
             double[] xValues,
             double[] yValues)
             : base(xValues, yValues, 4)
        {
            NumberOfNeededDatapoints = 5;
        }
    }

    // f(x) = a0 + a1x1 + a2x2 ...
    public abstract class PolynomialFit : CurveFit
    {
        private alglib.barycentricinterpolant _bci;
        private alglib.polynomialfitreport _polynomialReport;
        /// <summary>
        /// Degrees below 1 are rejected; the fit has polynomialDegree + 1 coefficients.
        /// </summary>
        public PolynomialFit(
            double[] xValues,
            double[] yValues,
            int polynomialDegree)
            : base(xValues, yValues)
        {
            if (polynomialDegree < 1)
            {
                throw new ApplicationException("Invalid polynomial degree.");
            }

            PolynomialDegree = polynomialDegree;
            NumberOfCoefficients = polynomialDegree + 1;
        }
        public int PolynomialDegree { get; private set; }
        /// <summary>
        /// Passes copies of the transformed data to ALGLIB, and info == 1 is the only accepted
        /// result code. HasMultipleRoots is recorded but does not change the return value;
        /// GetXGivenY reads it instead. RSquared comes from ComputeRSquared rather than from the
        /// library report.
        /// </summary>
        public override bool FitIt()
        {
            if (!InitializeFit())
            {
                return false;
            }

            var info = default(int);
            var xValues = new double[XValues.Length];
            var yValues = new double[XValues.Length];
            Array.Copy(XValues, xValues, XValues.Length);
            Array.Copy(YValues, yValues, YValues.Length);

            try
            {
                // The third argument is the number of basis functions, one more than the degree;
                // polynomialbar2pow then turns the barycentric interpolant into ordinary power
                // coefficients.
                alglib.polynomialfit(xValues, yValues, PolynomialDegree + 1, out info, out _bci, out _polynomialReport);
                alglib.polynomialbar2pow(_bci, out double[] coeffs);
                Coefficients = coeffs;
            }
            catch (Exception)
            {
                State.AddError(CurveFitError.UnHandledError);
                State.IsFitOK = false;
                return false;
            }

            if (info == 1)
            {
                State.IsFitOK = true;
            }
            else
            {
                State.AddError(CurveFitError.UnHandledError);
                return false;
            }

            State.HasMultipleRoots = CheckForMultipleRoots();
            if (State.IsFitOK)
            {
                ComputeRSquared();
                RMSE = _polynomialReport.rmserror;
            }

            return State.IsFitOK;
        }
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

            var y = Polynomials.EvaluatePolynomial(Coefficients, x);
            return ReverseYTransformation(y);
        }
        /// <summary>
        /// Validation and the HasMultipleRoots refusal come first, so only a fit without that flag
        /// reaches root finding.
        /// </summary>
        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            y = ApplyYTransformation(y);

            var yIsValid = ValidateInterpolationYInput(y);
            if (yIsValid != 1)
            {
                return yIsValid;
            }

            if (State.HasMultipleRoots)
            {
                return double.NaN;
            }

            // Subtracting y from the constant term turns p(x) = y into p(x) - y = 0 on a copy,
            // leaving Coefficients untouched. Example: coefficients {1, 2} (1 + 2x) and y = 5
            // become {-4, 2}, whose root 2 is kept if it lies between MinX and MaxX; if no root is
            // in range the result is NaN.
            var coeffs = (double[])Coefficients.Clone();
            coeffs[0] -= y;

            PolynomialRootFinding.PolynomialRootsAlglib(coeffs, PolynomialDegree, out double[] roots);
            var xValuesInRange = new List<double>();
            foreach (var root in roots)
            {
                if (root >= MinX && root <= MaxX)
                {
                    xValuesInRange.Add(root);
                }
            }

            if (xValuesInRange.Count == 0)
            {
                return double.NaN;
            }

            // Only the first in-range root, in the order PolynomialRootsAlglib returns them, is
            // used.
            var x = ReverseXTransformation(xValuesInRange[0]);
            if (x < 0 && allowNegativeX == false)
            {
                return double.NegativeInfinity;
            }
            return x;
        }

        /// <summary>
        /// Beyond the horizontal test, degrees 2 and up count as having multiple roots when
        /// Polynomials.ComputeFunctionExtrema returns 1 or more for the range MinX to MaxX.
        /// </summary>
        protected override bool CheckForMultipleRoots()
        {
            if (base.CheckForMultipleRoots())
            {
                return true;
            }

            if (PolynomialDegree == 1)
            {
                // For a FIRST order polynomial, fitCurveSlope being zero means that the curve is a straight horizontal line 
                // with multiple roots... which is the case this method looks for anyway... so lets kick out quick.
                return false;
            }

            // Since the derivative of a polynomal is another polynomial, it has extrema.
            // Derivatives with 2 extrema might cross the x axis 2 times...
            if (Polynomials.ComputeFunctionExtrema(Coefficients, PolynomialDegree, MinX, MaxX, false) >= 1)
            {
                return true;
            }
            return false;
        }
    }
}
