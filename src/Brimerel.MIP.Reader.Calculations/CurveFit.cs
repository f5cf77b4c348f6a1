/*
 * Base for the curve fits: it holds the data arrays, the axis transforms, the coefficients, the
 * goodness-of-fit values and a CurveFitState that records whether a fit was computed, succeeded or
 * has multiple roots. Every FitIt shown calls InitializeFit first, which validates the raw input
 * and then rewrites XValues and YValues in place into log10 or reciprocal space, so fitting,
 * MinX/MaxX and range checks all work in that space. Lookups take raw values, push them through
 * ApplyXTransformation or ApplyYTransformation, validate, evaluate, and map the answer back with
 * the Reverse methods. ValidateInterpolationYInput returns 1 to mean "go on" and otherwise the NaN
 * or infinity the caller should return unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public abstract class CurveFit : ICurveFit
    {
        /// <summary>
        /// The arrays are stored by reference, so the transforms in InitializeFit overwrite the
        /// caller's x and y arrays. Coefficients is not set here; subclasses assign it.
        /// </summary>
        public CurveFit(double[] x, double[] y)
        {
            State = new CurveFitState();
            EquationString = string.Empty;

            GenericEquationString = string.Empty;
            GenericEquationCoefficients = new Dictionary<string, string>();

            RSquared = double.NaN;
            XAxisTransformation = ScaleType.Linear;
            YAxisTransformation = ScaleType.Linear;

            XValues = x;
            YValues = y;
        }

        public CurveFitState State { get; protected set; }
        /// <summary>
        /// Direction comes from the first and last entries of YValues in array order, not sorted by
        /// x, and after any transform has been applied. Example: {1, 3, 1} has equal ends but
        /// differing values, so it is InitialOrFinalDecreasing, while {2, 2, 2} is Horizontal. An
        /// inverse Y transform reverses the order of positive values, so increasing raw data reads
        /// as Decreasing once InitializeFit has run.
        /// </summary>
        public Slope FitCurveSlope
        {
            get
            {
                var startYAxisValue = YValues[0];
                if (startYAxisValue < YValues[YValues.Length - 1])
                {
                    return Slope.Increasing;
                }
                if (startYAxisValue > YValues[YValues.Length - 1])
                {
                    return Slope.Decreasing;
                }
                if (YValues.All(v => v.Equals(startYAxisValue)))
                {
                    return Slope.Horizontal;
                }
                return Slope.InitialOrFinalDecreasing;
            }
        }
        public ScaleType XAxisTransformation { get; set; }
        public ScaleType YAxisTransformation { get; set; }
        public double[] Coefficients { get; protected set; }
        public double[] XValues { get; protected set; }
        public double[] YValues { get; protected set; }
        public double RSquared { get; protected set; }
        public double RMSE { get; protected set; }
        public int NumberOfCoefficients { get; protected set; }
        public string EquationString { get; set; }
        public string GenericEquationString { get; set; }
        public Dictionary<string, string> GenericEquationCoefficients { get; set; }
        public int NumberOfNeededDatapoints { get; protected set; }

        public double MinY => YValues.Min();
        public double MaxY => YValues.Max();
        public double MinX => XValues.Min();
        public double MaxX => XValues.Max();
        /// <summary>
        /// Returns the Y paired with the first X equal to the minimum; MinX is re-evaluated on each
        /// pass of the loop. An empty XValues gives NaN because the loop never runs.
        /// </summary>
        public double YAtMinX
        {
            get
            {
                for (int i = 0; i < XValues.Length; ++i)
                {
                    if (XValues[i] == MinX)
                    {
                        return YValues[i];
                    }
                }

                return double.NaN;
            }
        }
        /// <summary>
        /// Same search as YAtMinX but for the largest X, returning the Y at its first occurrence.
        /// </summary>
        public double YAtMaxX
        {
            get
            {
                for (int i = 0; i < XValues.Length; ++i)
                {
                    if (XValues[i] == MaxX)
                    {
                        return YValues[i];
                    }
                }

                return double.NaN;
            }
        }
        /// <summary>
        /// Both flags read false until InitializeFit has set IsFitComputed, whatever else the state
        /// holds.
        /// </summary>
        public bool IsFitOK => State.IsFitComputed && State.IsFitOK;
        public bool HasMultipleRoots => State.IsFitComputed && State.HasMultipleRoots;

        /// <summary>
        /// Compares against MinX and MaxX of the stored XValues, which are already transformed
        /// after a fit, so x must be given in that same space.
        /// </summary>
        public virtual bool IsXValueWithinRange(double x)
        {
            if (XValues == null) return false;
            if (XValues.Length == 0) return false;

            return x >= MinX && x <= MaxX;
        }
        public abstract bool FitIt();
        public abstract double GetXGivenY(double y, bool allowNegativeX = false);
        public abstract double GetYGivenX(double x, bool validateX = true);

        /// <summary>
        /// The fit is marked as computed even when validation then fails, so later lookups reach
        /// the IsFitOK check instead of the "not initialized" exception. Validation runs on the raw
        /// values before any transform, which is why log and inverse axes are checked for
        /// non-positive or zero values there. Example: on a log X axis {1, 10, 100} becomes {0, 1,
        /// 2}.
        /// </summary>
        protected bool InitializeFit()
        {
            State.IsFitComputed = true;
            ValidateCurveFitInput();
            if (!State.IsInputValid)
            {
                return false;
            }

            if (XAxisTransformation == ScaleType.Log)
            {
                for (int i = 0; i < XValues.Length; ++i)
                {
                    XValues[i] = Math.Log10(XValues[i]);
                }
            }

            // Reciprocal example: {2, 4} becomes {0.5, 0.25}, which reverses the order of positive
            // values.
            if (XAxisTransformation == ScaleType.Inverse)
            {
                for (int i = 0; i < XValues.Length; ++i)
                {
                    XValues[i] = 1 / XValues[i];
                }
            }

            if (YAxisTransformation == ScaleType.Log)
            {
                for (int i = 0; i < YValues.Length; ++i)
                {
                    YValues[i] = Math.Log10(YValues[i]);
                }
            }

            if (YAxisTransformation == ScaleType.Inverse)
            {
                for (int i = 0; i < YValues.Length; ++i)
                {
                    YValues[i] = 1 / YValues[i];
                }
            }

            return true;
        }
        /// <summary>
        /// Maps a value in the fitted X space back to the raw axis; an inverse value of 0 has no
        /// reciprocal and yields NaN, while the log case accepts any input.
        /// </summary>
        protected double ReverseXTransformation(double x)
        {
            if (XAxisTransformation == ScaleType.Log)
            {
                return Math.Pow(10, x);
            }

            if (XAxisTransformation == ScaleType.Inverse)
            {
                if (x != 0)
                {
                    return 1 / x;
                }

                return double.NaN;
            }

            return x;
        }

        /// <summary>
        /// Mirror of ReverseXTransformation for the Y axis, with the same NaN result for a zero on
        /// an inverse axis.
        /// </summary>
        protected double ReverseYTransformation(double y)
        {
            if (YAxisTransformation == ScaleType.Log)
            {
                return Math.Pow(10, y);
            }

            if (YAxisTransformation == ScaleType.Inverse)
            {
                if (y != 0)
                {
                    return 1 / y;
                }

                return double.NaN;
            }

            return y;
        }
        /// <summary>
        /// Maps a raw Y into the fitted space; zero or negative values on a log axis, and zero on
        /// an inverse axis, give NaN, which ValidateInterpolationYInput then rejects as NaN.
        /// Example: 100 on a log axis gives 2.
        /// </summary>
        protected double ApplyYTransformation(double y)
        {
            if (YAxisTransformation == ScaleType.Log)
            {
                if (y <= 0)
                {
                    return double.NaN;
                }

                y = Math.Log10(y);
            }
            else if (YAxisTransformation == ScaleType.Inverse)
            {
                if (y == 0)
                {
                    return double.NaN;
                }

                y = 1 / y;
            }

            return y;
        }
        /// <summary>
        /// Same rules as ApplyYTransformation for X; a NaN produced here makes
        /// ValidateInterpolationXInput throw an ArgumentException rather than return false.
        /// </summary>
        protected double ApplyXTransformation(double x)
        {
            if (XAxisTransformation == ScaleType.Log)
            {
                if (x <= 0)
                {
                    return double.NaN;
                }

                x = Math.Log10(x);
            }
            else if (XAxisTransformation == ScaleType.Inverse)
            {
                if (x == 0.0)
                {
                    return double.NaN;
                }

                x = 1 / x;
            }

            return x;
        }

        /// <summary>
        /// Works in the transformed space: each stored x is reversed to the raw axis so GetYGivenX
        /// can take it, and the raw prediction is transformed again before its squared residual
        /// against the stored y is added. RSquared is 1 minus that residual sum over the total sum
        /// of squares from Statistics.ComputeTotalSumOfSquares; mismatched lengths leave it NaN.
        /// </summary>
        protected virtual void ComputeRSquared()
        {
            RSquared = double.NaN;
            if (XValues.Length != YValues.Length)
            {
                return;
            }

            var sst = Statistics.ComputeTotalSumOfSquares(YValues);

            var sse = 0.0;
            double x;
            double givenYValue;
            for (int i = 0; i < YValues.Length; ++i)
            {
                x = ReverseXTransformation(XValues[i]);
                // GetYGivenX validates x by default, so a prediction that fails validation comes
                // back as NaN and turns both the sum and RSquared into NaN.
                givenYValue = GetYGivenX(x);
                givenYValue = ApplyYTransformation(givenYValue);
                sse += Math.Pow(YValues[i] - givenYValue, 2);
            }

            RSquared = 1 - (sse / sst);
        }

        /// <summary>
        /// Throws for NaN or infinite x or when no fit was started, and returns false for a failed
        /// fit or an x outside the data range. Only a LinearRegressionFit with IsExtrapolate set
        /// accepts x outside [MinX, MaxX].
        /// </summary>
        protected virtual bool ValidateInterpolationXInput(double x)
        {
            if (double.IsInfinity(x) || double.IsNaN(x))
            {
                throw new ArgumentException("Given x value is invalid.");
            }

            if (!State.IsFitComputed)
            {
                throw new ApplicationException("Fit has not been initialized yet");
            }

            if (!State.IsFitOK)
            {
                return false;
            }

            var linReg = this as LinearRegressionFit;
            if (linReg == null)
            {
                // Not a linear regression fit. Must validate given x to be within x value range.
                if (!IsXValueWithinRange(x))
                {
                    return false;
                }
            }
            else
            {
                // this is a linear regression fit
                if (linReg.IsExtrapolate)
                {
                    // user allowed extrapolation... just return true
                    return true;
                }

                // user requested no extrapolation... validate x
                return IsXValueWithinRange(x);
            }

            return true;
        }

        /// <summary>
        /// Returns NaN to reject and 1 to accept; subclasses override it to also return plus or
        /// minus infinity for y beyond the curve's range.
        /// </summary>
        protected virtual double ValidateInterpolationYInput(double y)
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

            return 1;
        }

        /// <summary>
        /// A horizontal curve maps one y to every x, so this base rule flags it; subclasses add
        /// their own shape checks on top.
        /// </summary>
        protected virtual bool CheckForMultipleRoots()
        {
            return FitCurveSlope == Slope.Horizontal;
        }
        /// <summary>
        /// Errors accumulate rather than stopping at the first one, so one call can record several
        /// problems, and an array holding both positive and negative infinity calls AddError with
        /// Infinity twice. Contains finds NaN because double.Equals treats NaN as equal to itself,
        /// unlike ==.
        /// </summary>
        private void ValidateCurveFitInput()
        {
            State.ClearErrors();

            // Check number of datapoints
            if (XValues.Length != YValues.Length)
            {
                State.AddError(CurveFitError.XDataPointsCountNotEqualToYDataPointsCount);
            }
            if (XValues.Length < NumberOfNeededDatapoints)
            {
                State.AddError(CurveFitError.TooFewDatapointsForCurveFitting);
            }

            // Check distinct x values: no duplicates
            if (XValues.Length != XValues.Distinct().Count())
            {
                State.AddError(CurveFitError.XValuesNotDistinct);
            }

            // Check if any of the input are NaN
            if (XValues.Contains(double.NaN) || YValues.Contains(double.NaN))
            {
                State.AddError(CurveFitError.NaNOrEmpty);
            }

            // Check if any of the input are Negative inf
            if (XValues.Contains(double.NegativeInfinity) || YValues.Contains(double.NegativeInfinity))
            {
                State.AddError(CurveFitError.Infinity);
            }

            // Check if any of the input are Positive inf
            if (XValues.Contains(double.PositiveInfinity) || YValues.Contains(double.PositiveInfinity))
            {
                State.AddError(CurveFitError.Infinity);
            }

            // Check generic input: must be limited to x > 0 if linear log transf
            if (XAxisTransformation == ScaleType.Log)
            {
                if (XValues.Count(x => x <= 0) > 0)
                {
                    State.AddError(CurveFitError.ZeroValuedXValuesNotSupportedForLogFit);
                }
            }

            // Check generic input: must be different than 0 if 1/x transf
            if (XAxisTransformation == ScaleType.Inverse && XValues.Contains(0))
            {
                State.AddError(CurveFitError.ZeroValuedXValuesNotSupportedForInverseFit);
            }

            // Check generic input: must be limited to Y > 0 if log/linear transf
            if (YAxisTransformation == ScaleType.Log)
            {
                if (YValues.Count(y => y <= 0) > 0)
                {
                    State.AddError(CurveFitError.ZeroValuedYValuesNotSupportedForLogFit);
                }
            }

            // Check generic input: Y must be different than 0 if 1/y transf
            if (YAxisTransformation == ScaleType.Inverse && YValues.Contains(0))
            {
                State.AddError(CurveFitError.ReciprocalYZero);
            }

            // Set even when errors were added; InitializeFit decides whether to continue through
            // State.IsInputValid.
            State.IsInputValidated = true;
        }
    }
}
