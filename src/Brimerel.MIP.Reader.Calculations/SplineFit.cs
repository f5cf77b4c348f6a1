/*
 * Serves as the shared base for spline fits. Forward evaluation goes through the alglib
 * interpolant, while inverse lookups work on the per-interval coefficient table in Equations that
 * a subclass fills during fitting. GetEquation extracts one interval's coefficients,
 * GetIndexOfEquation locates the interval bracketing a y value from the data points, and
 * ValidateInterpolationYInput maps out-of-range y to infinities depending on the curve's slope.
 */
using System;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public abstract class SplineFit : CurveFit
    {
        public SplineFit(double[] xValues, double[] yValues, bool isCubicSpline) : base(xValues, yValues)
        {
            // n data points give n - 1 intervals with one equation each, so 5 points give 4.
            this.NumberOfEquations = this.XValues.Length - 1;
        }

        public int NumberOfEquations { get; protected set; }

        public double[,] Equations { get; protected set; }

        public alglib.spline1dinterpolant SplineInterpolant { get; protected set; }

        /// <summary>
        /// x is transformed before validation and evaluation, and the result is transformed back.
        /// Exceptions from the alglib call are rethrown as ApplicationException carrying the
        /// original message.
        /// </summary>
        public override double GetYGivenX(double x, bool validateX = true)
        {
            x = this.ApplyXTransformation(x);
            if (validateX && !this.ValidateInterpolationXInput(x))
            {
                return double.NaN;
            }

            double y = double.NaN;

            try
            {
                y = alglib.spline1dcalc(this.SplineInterpolant, x);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Interpolation of y value failed: " + ex.Message);
            }

            // transform y
            return this.ReverseYTransformation(y);
        }

        /// <summary>
        /// Copies columns 2 onward of one Equations row, skipping the interval bounds in columns 0
        /// and 1. An index outside 0..NumberOfEquations-1 throws.
        /// </summary>
        public double[] GetEquation(int idxInterval)
        {
            if (idxInterval < 0 || idxInterval >= this.NumberOfEquations)
            {
                throw new ArgumentOutOfRangeException("Wrong index for equation given.");
            }

            double[] equation = new double[this.NumberOfCoefficients];
            for (int j = 0; j < this.NumberOfCoefficients; j++)
            {
                equation[j] = this.Equations[idxInterval, j + 2];
            }

            return equation;
        }

        protected double EvaluateSpline(double x)
        {
            // The first interval containing x wins, so an x on a shared knot uses the left
            // interval, and x outside all data gives NaN. The polynomial is evaluated at the
            // offset from the interval start.
            int idxInterval = -1;
            for (int i = 0; i < this.XValues.Length - 1; i++)
            {
                if (x >= this.XValues[i] && x <= this.XValues[i + 1])
                {
                    idxInterval = i;
                    break;
                }
            }

            if (idxInterval == -1)
            {
                return double.NaN;
            }

            double[] equation = this.GetEquation(idxInterval);
            return Polynomials.EvaluatePolynomial(equation, x - this.Equations[idxInterval, 0]);
        }

        /// <summary>
        /// Intervals are bracketed by the y values of neighbouring data points, in ascending or
        /// descending order according to the fitted slope. Returns -1 when no interval brackets y
        /// or the slope is neither increasing nor decreasing.
        /// </summary>
        protected int GetIndexOfEquation(double y)
        {
            for (int i = 0; i < this.NumberOfEquations; i++)
            {
                double[] equation = this.GetEquation(i);

                if (this.FitCurveSlope == Slope.Increasing)
                {
                    if (y >= this.YValues[i] && y <= this.YValues[i + 1])
                    {
                        return i;
                    }
                }
                else if (this.FitCurveSlope == Slope.Decreasing)
                {
                    if (y >= this.YValues[i + 1] && y <= this.YValues[i])
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        protected override void ComputeRSquared()
        {
            // for splines this doesn't make sense since it's a mess which equation to take
            this.RSquared = double.NaN;
        }

        protected override double ValidateInterpolationYInput(double y)
        {
            // A base result other than 1 is passed straight through.
            double isYValid = base.ValidateInterpolationYInput(y);
            if (isYValid != 1.0)
            {
                return isYValid;
            }

            // For an increasing curve, y above MaxY maps to positive infinity and y below MinY to
            // negative infinity; for a decreasing curve the signs swap. Any other slope yields
            // NaN, and a return of 1 means y is usable.
            if (this.FitCurveSlope == Slope.Increasing)
            {
                // If the value is above the largest value then return positive infinity.
                if (y > this.MaxY)
                {
                    return double.PositiveInfinity;
                }

                if (y < this.MinY)
                {
                    return double.NegativeInfinity;
                }
            }
            else if (this.FitCurveSlope == Slope.Decreasing)
            {
                // If the value is above the largest value then return negative infinity.
                if (y > this.MaxY)
                {
                    return double.NegativeInfinity;
                }

                if (y < this.MinY)
                {
                    return double.PositiveInfinity;
                }
            }
            else
            {
                return double.NaN;
            }
            
            return 1;
        }
    }
}
