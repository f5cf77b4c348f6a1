/*
 * Curve fit result types: error codes, a per-fit error state, the fit and graph contracts, and a
 * helper that groups result rows by sample group. CurveFitState collects errors while input is
 * checked, and IsInputValid is read off that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// Errors of a curve fit. A code that a fit raises under its own name has the value of the code whose message it shares
    /// </summary>
    public enum CurveFitError
    {
        /// <summary>
        /// Later names are aliases of earlier codes: XValuesNotDistinct equals
        /// AllSampleConcentraionsAreTheSame (3), and NaNOrEmpty, Infinity and
        /// InvalidYAxisAsymptotes all equal InvalidArgument (1).
        /// </summary>
        UnknownError,
        InvalidArgument,
        NotEnoughDataPoints,
        AllSampleConcentraionsAreTheSame,
        CholeskyFailedBecauseMatrixNotPositiveDefinite,
        CholeskyFailedBecauseMatrixSingularPositiveSemiDefinite,
        ExcessiveIterationsInCGDueToIll_conditionedMatrix,
        MaximumIterationsReached,
        LogarithmicXNegative,
        ReciprocalXZero,
        LogarithmicYNegative,
        LogarithmicYNegativeExtrapolation,
        ReciprocalYZero,
        CustomLogisticLimitsImpossible,
        MultipleRoots,
        CurveFitMultipleRoots = MultipleRoots,
        LowR2,
        CurveFitLowR2 = LowR2,
        /// <summary>
        /// Because aliases share values, a switch cannot list an alias and its target as separate
        /// cases, and ToString of such a value may show either name.
        /// </summary>
        XDataPointsCountNotEqualToYDataPointsCount = InvalidArgument,
        TooFewDatapointsForCurveFitting = NotEnoughDataPoints,
        XValuesNotDistinct = AllSampleConcentraionsAreTheSame,
        NaNOrEmpty = InvalidArgument,
        Infinity = InvalidArgument,
        ZeroValuedXValuesNotSupportedForLogFit = LogarithmicXNegative,
        ZeroValuedXValuesNotSupportedForInverseFit = ReciprocalXZero,
        ZeroValuedYValuesNotSupportedForLogFit = LogarithmicYNegative,
        ZeroValuedXValuesNotSupportedForLogLinFit = LogarithmicXNegative,
        OptimizerFailed = CholeskyFailedBecauseMatrixSingularPositiveSemiDefinite,
        UnHandledError = UnknownError,
        InvalidYAxisAsymptotes = InvalidArgument
    }

    public class CurveFitState
    {
        /// <summary>
        /// Errors returns this list itself, so callers see errors added later.
        /// </summary>
        private readonly List<CurveFitError> _errors = new List<CurveFitError>();

        public bool IsFitOK { get; set; }
        public bool IsFitComputed { get; set; }
        public bool HasMultipleRoots { get; set; }
        /// <summary>
        /// Set by callers and not tied to the error list.
        /// </summary>
        public bool IsInputValidated { get; set; }
        /// <summary>
        /// True when no error has been added, including before any validation has run.
        /// </summary>
        public bool IsInputValid => _errors.Count == 0;
        public IEnumerable<CurveFitError> Errors => _errors;

        public void AddError(CurveFitError error)
        {
            _errors.Add(error);
        }

        public void ClearErrors()
        {
            // Clearing makes IsInputValid true again.
            _errors.Clear();
        }
    }

    public enum Slope
    {
        Increasing,
        Decreasing,
        Horizontal,
        InitialOrFinalDecreasing
    }

    public interface ICurveFit
    {
        double[] Coefficients { get; }
        string EquationString { get; set; }
        string GenericEquationString { get; set; }
        Dictionary<string, string> GenericEquationCoefficients { get; set; }
        bool IsFitOK { get; }
        bool HasMultipleRoots { get; }
        double MinX { get; }
        double MaxX { get; }
        double RSquared { get; }
        int NumberOfNeededDatapoints { get; }
        CurveFitState State { get; }
        double[] XValues { get; }
        double[] YValues { get; }

        bool FitIt();

        double GetXGivenY(double y, bool allowNegativeX = false);

        double GetYGivenX(double x, bool validateX = true);
    }

    /// <summary>
    /// These calculation interfaces have no members and only mark types.
    /// </summary>
    public interface ICurveFitCalculation
    {
    }

    public interface IStandardCurveCalculation
    {
    }

    public interface IDoseResponseCalculation
    {
    }

    public interface IClassificationCalculation
    {
    }

    public interface IGraphCalculation
    {
    }

    public interface IGraphData
    {
    }

    public interface IGraphChartData
    {
        string SeriesName { get; }
        object XValue { get; }
        double YValue { get; }
    }

    public interface IGraphCalculationData
    {
        GraphCalculationType GraphType { get; set; }
        IEnumerable<IGraphChartData> Data { get; set; }
    }

    public enum GraphCalculationType
    {
        EndPoint,
        Kinetic
    }

    public static class ResultRowExtensions
    {
        /// <summary>
        /// The rows of each given group that occurs in them, by group Id
        /// </summary>
        public static Dictionary<Guid, List<ResultRow>> GroupResultRowsBySampleGroup(this List<ResultRow> rows, List<SampleGroup> groups)
        {
            // A null group list gives an empty dictionary. Example: r1 in G1 and r2 in G1 and G2,
            // with groups G1, G2 and G3, give G1: [r1, r2] and G2: [r2]. G3 is dropped for having
            // no rows, a row can appear under several groups, and a repeated group Id keeps one
            // entry.
            return (groups ?? new List<SampleGroup>())
                .Select(g => new { g.Id, Rows = rows.Where(r => r.SampleGroups.Any(s => s.Id == g.Id)).ToList() })
                .Where(g => g.Rows.Count > 0)
                .GroupBy(g => g.Id)
                .ToDictionary(g => g.Key, g => g.First().Rows);
        }
    }
}
