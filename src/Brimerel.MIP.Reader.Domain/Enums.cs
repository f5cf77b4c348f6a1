/*
 * Enumerations of the reader domain. Several members are aliases that share another member's
 * value, so the member after an alias continues from the aliased value.
 */
using System;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// What a result item holds; a step adds its own flag to the flags of its source
    /// </summary>
    [Flags]
    public enum ResultDataType : long
    {
        /// <summary>
        /// Each member is a separate bit, so flags combine with |: Absorbance | BlankSubtraction is
        /// 3. NotInitialized is 0 and holds no flag, so HasFlag(NotInitialized) is true for every
        /// value.
        /// </summary>
        NotInitialized = 0,
        Absorbance = 1L << 0,
        BlankSubtraction = 1L << 1,
        C = 1L << 2,
        CalculatedResult = 1L << 3,
        Classification = 1L << 4,
        CurveFit = 1L << 5,
        DilutionCorrected = 1L << 6,
        Double = 1L << 7,
        Endpoint = 1L << 8,
        General = 1L << 9,
        /// <summary>
        /// GeneralData is the same bit as General, not a new one.
        /// </summary>
        GeneralData = General,
        Graph = 1L << 10,
        Inhibition = 1L << 11,
        LuminescenceSignal = 1L << 12,
        Normalized = 1L << 13,
        PerMeas = 1L << 14,
        PerMeasAndTime = 1L << 15,
        PerSample = 1L << 16,
        PerWell = 1L << 17,
        Raw = 1L << 18,
        RowReference = 1L << 19,
        SampleGroup = 1L << 20,
        SimpleData = 1L << 21,
        Single = 1L << 22,
        SingleValue = 1L << 23,
        Spectral_Calculated = 1L << 24,
        Spectral_MaxIntensity = 1L << 25,
        Spectral_Ratio = 1L << 26,
        StepCalculation = 1L << 27,
        Summary = 1L << 28,
        Well = 1L << 29,
        XRepeat = 1L << 30
    }

    public enum ScaleType
    {
        Linear,
        Log,
        /// <summary>
        /// Logarithmic and Reciprocal are alias names, so Inverse stays 2.
        /// </summary>
        Logarithmic = Log,
        Inverse,
        Reciprocal = Inverse
    }

    public enum CurveFitTypes
    {
        Linear,
        PolynomialQuadratic,
        PolynomialCubic,
        PolynomialQuartic,
        SplineLinear,
        SplineCubic,
        CustomLogistic,
        CustomLogisticWithLimits,
        FourParameterLogistic,
        FiveParameterLogistic
    }

    public enum WavelengthFormat
    {
        None,
        Absorption,
        ElectronLocationDirection
    }

    public enum WavelengthType
    {
        Absorption,
        Emission,
        Excitation
    }

    public enum CalculationType
    {
        Average,
        Sum,
        StandardDeviation,
        MinimumReduction,
        MaximumReduction,
        Range,
        PeakSearch,
        Maximum,
        RatioWithinSpectrum,
        RatioBetweenSpectra,
        SelectWavelengthRange,
        SelectSingleWavelength,
        Normalization,
        Difference,
        Ratio,
        Multiplicate,
        Divide,
        KineticRead,
        /// <summary>
        /// KineticSelectReading equals KineticRead (17), so KineticReadRange is 18.
        /// </summary>
        KineticSelectReading = KineticRead,
        KineticReadRange,
        KineticMax,
        KineticBaseSubtract,
        KineticAvg,
        KineticIntegral,
        KineticAvgRate,
        KineticMaxRate,
        KineticTimeToChange
    }

    public enum ReactionType
    {
        PositiveReaction,
        NegativeReaction,
        FindBestReaction
    }

    public enum KineticRateUnit
    {
        PerSecond,
        PerMinute,
        PerHour
    }

    public enum KineticChangeType
    {
        AbsoluteChange,
        RelativeChange
    }

    /// <summary>
    /// The subject selects which fields QCItem requires and how its rule text starts.
    /// </summary>
    public enum QCSubject
    {
        Value,
        TwoSampleAbsDiff,
        AverageValue,
        StandardDeviationValue,
        CoefficientOfVariation,
        ResultSample,
        WellSampleValue,
        Order,
        R2,
        /// <summary>
        /// RSquaredFactor equals R2, so Translate gives it the same text.
        /// </summary>
        RSquaredFactor = R2
    }

    public enum QCComparison
    {
        Greater,
        GreaterOrEqual,
        Smaller,
        SmallerOrEqual,
        /// <summary>
        /// Inside and InsideOrEqual need both limits; DeviationPositive and DeviationNegative fall
        /// to the default branches of QCItem, which need a center point and a maximum deviation.
        /// </summary>
        Inside,
        InsideOrEqual,
        DeviationPositive,
        DeviationNegative
    }

    public enum StepType
    {
        CustomFormula
    }

    public enum ResultUnit
    {
        /// <summary>
        /// ResultUnit has only Empty, which GetString turns into an empty string.
        /// </summary>
        Empty
    }
}
