/*
 * Piecewise-linear interpolation through the transformed data using ALGLIB's spline1dbuildlinear,
 * with the per-segment table from spline1dunpack kept in Equations. GetXGivenY picks a segment
 * through GetIndexOfEquation and solves that segment's line, and CheckForMultipleRoots flags any
 * curve whose segment slopes change direction, which makes GetXGivenY return NaN.
 */
using System;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
    public class LinearSplineFit : SplineFit
    {
        public LinearSplineFit(double[] xValues, double[] yValues)
            : base(xValues, yValues, false)
        {
            NumberOfCoefficients = 2;
            NumberOfNeededDatapoints = 2;
        }
        /// <summary>
        /// RMSE is left NaN. If building or unpacking throws, UnHandledError is added and IsFitOK
        /// is not set.
        /// </summary>
        public override bool FitIt()
        {
            if (!InitializeFit())
            {
                return false;
            }

            alglib.spline1dinterpolant splineTmp;
            double[,] equationsTmp;
            var nodeCount = default(int);

            try
            {
                equationsTmp = Equations;
                alglib.spline1dbuildlinear(XValues, YValues, out splineTmp);
                alglib.spline1dunpack(splineTmp, out nodeCount, out equationsTmp);
                SplineInterpolant = splineTmp;
                Equations = equationsTmp;
                RMSE = double.NaN;
                ComputeRSquared();
            }
            catch (Exception)
            {
                State.AddError(CurveFitError.UnHandledError);
                return false;
            }
            State.IsFitOK = true;
            State.HasMultipleRoots = CheckForMultipleRoots();
            return State.IsFitOK;
        }

        public override double GetXGivenY(double y, bool allowNegativeX = false)
        {
            y = ApplyYTransformation(y);

            var isYValid = ValidateInterpolationYInput(y);
            if (isYValid != 1)
            {
                return isYValid;
            }

            if (State.HasMultipleRoots)
            {
                return double.NaN;
            }

            // y outside the data's range returns -infinity below MinY and +infinity above MaxY.
            if (y < MinY)
            {
                return double.NegativeInfinity;
            }
            if (y > MaxY)
            {
                return double.PositiveInfinity;
            }

            // Solves eq[0] + eq[1] * t = y for the offset t from the segment's start, then adds
            // column 0 of that Equations row. Example: eq {2, 3}, y = 8 and a row starting at 1
            // give t = 2 and x = 3.
            var indexEquation = GetIndexOfEquation(y);
            var eq = GetEquation(indexEquation);
            if (eq[1] == 0)
            {
                throw new ApplicationException("Cannot interpolate: slope is zero. Multiple roots detection failed!");
            }

            var x = (y - eq[0]) / eq[1];
            return ReverseXTransformation(x + Equations[indexEquation, 0]);
        }

        /// <summary>
        /// Flags any change of slope sign between neighbouring segments, including a change to or
        /// from a flat segment. Example: slopes +, +, - return true at the third segment; the first
        /// segment is never compared.
        /// </summary>
        protected override bool CheckForMultipleRoots()
        {
            if (base.CheckForMultipleRoots())
            {
                return true;
            }

            // Check the signs of the slopes
            var previousSlopeSign = Slope.Decreasing;
            double[] eq;
            var sign = new Slope[NumberOfEquations];
            for (var i = 0; i < NumberOfEquations; ++i)
            {
                eq = GetEquation(i);
                if (eq[1] == 0)
                {
                    sign[i] = Slope.Horizontal;
                }
                else
                {
                    sign[i] = eq[1] > 0 ? Slope.Increasing : Slope.Decreasing;
                }
            }
            for (int p = 0; p < sign.Length; ++p)
            {
                if (p != 0 && sign[p] != previousSlopeSign)
                {
                    return true;
                }
                previousSlopeSign = sign[p];
            }

            return false;
        }
    }
}
