/*
 * Fits a piecewise cubic or Akima spline through the data points with alglib and inverts it to
 * find x for a given y. FitIt must succeed first: it builds the interpolant chosen by
 * SplineBoundary, unpacks its per-interval coefficient table into Equations, and then flags curves
 * that are not monotone. GetXGivenY relies on that table and flag. It picks the interval whose
 * data points bracket y, solves that interval's shifted cubic for its roots, and filters them by
 * range and by interval. If no root lies in the interval, it falls back to the root nearest the x
 * of the closest data point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class CubicSplineFit : SplineFit
    {
        /// <summary>
        /// The base is told this is a cubic spline; each interval has 4 coefficients, and at least
        /// 3 points are required.
        /// </summary>
        public CubicSplineFit(double[] xValues, double[] yValues, int splineBoundary = 0) : base(xValues, yValues, true)
        {
            this.SplineBoundary = splineBoundary;
            this.NumberOfCoefficients = 4;
            this.NumberOfNeededDatapoints = 3;
        }

        public int SplineBoundary { get; protected set; }

        public override bool FitIt()
        {
            if (!this.InitializeFit())
            {
                return false;
            }

            try
            {
                double[,] m = this.Equations;
                switch (this.SplineBoundary)
                {
                    // Boundary type 2 on both ends with value 0.0 fixes the second derivative at
                    // zero there, giving a natural cubic spline.
                    case 0:
                        {
                            alglib.spline1dbuildcubic(this.XValues, this.YValues, this.XValues.Length, 2, 0.0, 2, 0.0, out alglib.spline1dinterpolant interpolant);
                            this.SplineInterpolant = interpolant;
                            break;
                        }

                    // Uses the library's default boundary conditions.
                    case 1:
                        {
                            alglib.spline1dbuildcubic(this.XValues, this.YValues, out alglib.spline1dinterpolant interpolant);
                            this.SplineInterpolant = interpolant;
                            break;
                        }

                    case 2:
                        {
                            alglib.spline1dbuildakima(this.XValues, this.YValues, out alglib.spline1dinterpolant interpolant);
                            this.SplineInterpolant = interpolant;
                            break;
                        }

                    default: this.SplineInterpolant = null; break;
                }

                // spline1dunpack yields one row per interval: the interval start and end in
                // columns 0 and 1, then the four coefficients of a cubic in (x - start).
                // GetEquation and GetXGivenY depend on this layout.
                alglib.spline1dunpack(this.SplineInterpolant, out int n, out m);
                this.Equations = m;
                // No residual is computed here, and ComputeRSquared in SplineFit sets R-squared to
                // NaN.
                this.RMSE = double.NaN;
                this.ComputeRSquared();
            }
            catch (Exception)
            {
                // Any failure while building or unpacking is reported as an optimizer failure, and
                // the fit is marked not OK.
                this.State.AddError(CurveFitError.OptimizerFailed);
                this.State.IsFitOK = false;
                return false;
            }

            this.State.IsFitOK = true;
            // The monotonicity check runs only after a successful build, because it reads the
            // unpacked Equations.
            this.State.HasMultipleRoots = this.CheckForMultipleRoots();
            return this.State.IsFitOK;
        }

        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            // transform y
            y = this.ApplyYTransformation(y);
            // The validator returns 1 for a usable y. Otherwise it returns the value to hand back
            // directly, such as an infinity for y beyond the data range or NaN.
            double isYValid = this.ValidateInterpolationYInput(y);
            if (isYValid != 1)
            {
                return isYValid;
            }

            // early exit for multiple roots
            if (this.State.HasMultipleRoots)
            {
                return double.NaN;
            }

            // substract from the equation for the interval of interest the given y, then we can use root finding for this equation
            double[] equation;

            // compute all roots
            // first we have to find the interval (i.e. equation) of y
            int eqIdx = this.GetIndexOfEquation(y);
            equation = this.GetEquation(eqIdx);
            // Subtracting y from the constant term turns the interval's cubic into one whose roots
            // are the offsets where the spline equals y.
            equation[0] = equation[0] - y;
            double intervalMin = this.Equations[eqIdx, 0];
            double intervalMax = this.Equations[eqIdx, 1];

            PolynomialRootFinding.PolynomialRootsAlglib(equation, 3, out double[] roots);
            List<double> resultList = new List<double>();

            // add valid roots first
            // valid: INSIDE INTERVAL: INTERVAL APPROACH
            for (int i = 0; i < roots.Length; i++)
            {
                if (double.IsNaN(roots[i]))
                {
                    continue;
                }

                // Roots are offsets from the interval start, so a root of 0.5 in an interval
                // starting at 2.0 means x = 2.5; only x within MinX..MaxX is kept.
                double x = roots[i] + intervalMin; // alglib equations are shifted!
                if (this.MinX <= x && this.MaxX >= x)
                {
                    resultList.Add(x);
                }
            }

            if (resultList.Count == 0)
            {
                return double.NaN;
            }
            else if (resultList.Count == 1)
            {
                // nothing to check if only one result!
                return this.ReverseXTransformation(resultList[0]);
            }
            else
            {
                // With several candidates, only those inside the interval found for y are trusted.
                Func<double, bool> intervalConstraint = (double r) => (r >= intervalMin) && (r <= intervalMax);

                var intervalFiltered = resultList.Where(intervalConstraint);

                // multiple hits, but one is "correct"!
                if (intervalFiltered.Count() == 1)
                {
                    return this.ReverseXTransformation(intervalFiltered.First());
                }
                else if (intervalFiltered.Count() > 1)
                {
                    // actually this should not happen here because we have already checked for this before...
                    throw new ApplicationException("Multiple x-values should not exist within one interval (multiple roots undetected)");
                }
                else
                {
                    // This happens when concentrations are extremely low (0.0307) and the raw data is very close to 0
                    double pseudoX = this.GetXOfClosestDatapoint(y);
                    // When no candidate lies in that interval, the one nearest the x of the data
                    // point whose y is closest is taken. For candidates 1.9 and 4.2 and a nearest
                    // data point at x = 2, the result is 1.9.
                    double x = this.GetClosestValue(resultList.ToArray(), pseudoX);
                    return this.ReverseXTransformation(x);
                }
            }
        }

        protected override bool CheckForMultipleRoots()
        {
            if (base.CheckForMultipleRoots())
            {
                return true;
            }

            double[] equation = new double[4];
            // Beyond the base check, any interval whose cubic has an extremum between its start
            // and end marks the curve as having multiple roots, and GetXGivenY then returns NaN.
            for (int i = 0; i < this.NumberOfEquations; i++)
            {
                equation = this.GetEquation(i);
                int extrema = Polynomials.ComputeFunctionExtrema(equation, 3, this.Equations[i, 0], this.Equations[i, 1], true);
                if (extrema >= 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans linearly for the data point whose y is nearest the given y. On a tie the earlier
        /// index wins, because only a strictly smaller distance replaces it. Returns NaN when there
        /// are no points.
        /// </summary>
        private double GetXOfClosestDatapoint(double y)
        {
            if (this.YValues.Length == 0)
            {
                return double.NaN;
            }

            int closestDatapointIdx = -1;
            for (int i = 0; i < this.YValues.Length; i++)
            {
                if (i == 0)
                {
                    closestDatapointIdx = 0;
                }
                else
                {
                    double distanceCurrent = Math.Abs(y - this.YValues[closestDatapointIdx]);
                    double distanceNow = Math.Abs(y - this.YValues[i]);
                    if (distanceNow < distanceCurrent)
                    {
                        closestDatapointIdx = i;
                    }
                }
            }

            return this.XValues[closestDatapointIdx];
        }

        /// <summary>
        /// Applies the same nearest-value scan to the candidate array, with ties again resolved to
        /// the first element.
        /// </summary>
        private double GetClosestValue(double[] values, double candidate)
        {
            if (values.Length == 0)
            {
                return double.NaN;
            }

            int closestIdx = -1;
            for (int i = 0; i < values.Length; i++)
            {
                if (i == 0)
                {
                    closestIdx = 0;
                }
                else
                {
                    double distanceCurrent = Math.Abs(candidate - values[closestIdx]);
                    double distanceNow = Math.Abs(candidate - values[i]);
                    if (distanceNow < distanceCurrent)
                    {
                        closestIdx = i;
                    }
                }
            }

            return values[closestIdx];
        }
    }
}
