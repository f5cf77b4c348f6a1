/*
 * These step-specific row types extend ResultRow with the extra numbers each calculation records
 * next to its value. A row built through ResultRow.Construct has only the base fields copied, so
 * these fields start at their defaults. ResultRow.Clone keeps them, because MemberwiseClone copies
 * the whole object.
 */
using System;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    public class BlankSubtractionResultRow : ResultRow
    {
        public double BlankValue { get; set; }
    }

    public class AverageRowSDCVResultRow : ResultRow
    {
        public double AVG { get; set; }
        public double SD { get; set; }
        public double CV { get; set; }
    }

    public class KineticReductionResultRow : ResultRow
    {
        public double AVG { get; set; }
        public double SD { get; set; }
        public double CV { get; set; }
    }

    public class NormalizationResultRow : ResultRow
    {
        public double ReferenceValue { get; set; }
    }

    public class PhotometricResultRow : ResultRow
    {
        public double Absorbance { get; set; }
        public double? Transmittance { get; set; }
    }

    public class PLCResultRow : ResultRow
    {
        public double BlankValue { get; set; }
        public double BlankedAbs { get; set; }
        public double CorrectedAbs { get; set; }
        public double CorrectionFactor { get; set; }
        public double CalculatedConcentration { get; set; }
    }

    public class ClassificationResultRow : ResultRow
    {
        public string Category { get; set; }
        /// <summary>
        /// System.Drawing is written in full because the file imports only System.
        /// </summary>
        public System.Drawing.Color Color { get; set; }
    }

    public class QualityControlResultRow : ResultRow
    {
        public string Tag { get; set; }
        public string Rule { get; set; }
        public string Text { get; set; }
        public string Comparison { get; set; }
        public bool Passed { get; set; }
        public int RuleIndex { get; set; }
        public System.Drawing.Color Color { get; set; }
    }

    public class CurveFitResultRow : ResultRow
    {
        public Guid FitGroup { get; set; }
        public CurveFitRowType RowType { get; set; }
        public double FittedSignal { get; set; }
        public double FittedConcentration { get; set; }
        public bool IsExtrapolated { get; set; }

        /// <summary>
        /// Measured signal less the signal of the curve at the row's concentration
        /// </summary>
        public double Residual => ParentValue - FittedSignal;
    }

    /// <summary>
    /// As a CurveFitResultRow this row also has Residual, which is ParentValue minus FittedSignal.
    /// </summary>
    public class CurveFitAverageRow : CurveFitResultRow
    {
        public double AVG { get; set; }
        public double SD { get; set; }
        public double CV { get; set; }
    }

    /// <summary>
    /// SampleGroup here is a single Guid, separate from the inherited SampleGroups list of
    /// SampleGroup objects.
    /// </summary>
    public class DoseResponseResultRow : CurveFitResultRow
    {
        public double EDLevel { get; set; }
        public Guid EDLevelId { get; set; }
        public double FittedEDSignal { get; set; }
        public Guid SampleGroup { get; set; }
    }

    /// <summary>
    /// Fitted is the zero member, so a new CurveFitResultRow has RowType Fitted until it is set.
    /// </summary>
    public enum CurveFitRowType
    {
        Fitted,
        StandardCurveAverage,
        StandardCurvePoint
    }
}
