using System;
using System.Text.RegularExpressions;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// A named variable of a formula: the results of a step, optionally of one sample, replicate or wavelength
    /// </summary>
    public class FormulaVariable
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public Sample Sample { get; set; }
        public Replicate Replicate { get; set; }
        public Step DataSourceStep { get; set; }
        public ResultField Field { get; set; } = ResultField.Value;
        public int? ExcitationWavelength { get; set; }
        public int? EmissionWavelength { get; set; }

        /// <summary>
        /// The pattern of a valid variable name in a step of the given type
        /// </summary>
        public Regex GetNameRegex(StepType stepType)
        {
            return new Regex("^[A-Za-z0-9]+$");
        }
    }

    /// <summary>
    /// A replicate that a step creates itself, e.g. for the points of a saved curve
    /// </summary>
    public class ReaderReplicate : Replicate
    {
        public object Contents { get; set; }
    }

    public class CutoffLimit
    {
        public int OrderNum { get; set; }
        public string Formula { get; set; }
        public string CategoryName { get; set; }
        public System.Drawing.Color Color { get; set; }
    }

    public class EDValue
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Enabled { get; set; }
        public double Value { get; set; }
    }

    public class Curve
    {
        public System.Collections.Generic.IEnumerable<CurvePoint> CurvePoints { get; set; }
    }

    public class CurvePoint
    {
        public double XValue { get; set; }
        public double YValue { get; set; }
        public string Name { get; set; }
        public string XUnit { get; set; }
    }
}
