/*
 * ResultRow holds one measured or calculated value together with its plate, well, sample,
 * wavelengths and point, and gives ways to copy it. Clone uses MemberwiseClone, so it keeps the
 * runtime type and any derived fields. CloneBase and Construct instead go through CopyTo into a
 * fresh instance. Every copy gets its own SampleGroups list and its own ÜberValue, but the copy
 * keeps the same Id. BasicValueCheck turns a row, or a pair of rows, into ResultRowState flags,
 * and GetValue selects the number a calculation reads.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// One result of a step: a value of a well (or sample) at one wavelength, iteration and point
    /// </summary>
    public class ResultRow
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid? ResultId { get; set; }
        public Plate Plate { get; set; }
        public Well Well { get; set; }
        public Sample Sample { get; set; }
        public Replicate Replicate { get; set; }
        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
        public Sample SpecificBlank { get; set; }
        public bool IsSpecificBlank { get; set; }
        /// <summary>
        /// Concentration, DilutionFactor and ParentValue start as NaN, and GetValue returns them
        /// unchanged, so an unset field reaches a calculation as NaN rather than zero.
        /// </summary>
        public double Concentration { get; set; } = double.NaN;
        public double DilutionFactor { get; set; } = double.NaN;

        /// <summary>
        /// Time of the measurement in 1/100 s
        /// </summary>
        public double MeasurementTime { get; set; }
        public double ParentValue { get; set; } = double.NaN;
        public int ExcitationWavelength { get; set; }
        public int EmissionWavelength { get; set; }
        public int Iteration { get; set; } = -1;
        public int WellPointX { get; set; }
        public int WellPointY { get; set; }
        public bool Disabled { get; set; }
        public bool Saturated { get; set; }
        public ÜberValue Value { get; set; }

        public string ReplicateString => Replicate?.Name ?? string.Empty;

        /// <summary>
        /// Creates a row of the derived type with the fields of the given row and a copy of its value
        /// </summary>
        public static TDerived Construct<TBase, TDerived>(TBase row) where TBase : ResultRow where TDerived : TBase, new()
        {
            // Only the ResultRow fields are copied, with ResultId kept, so any fields declared on
            // TDerived keep their defaults.
            var result = new TDerived();
            row.CopyTo(result, true);
            return result;
        }

        /// <summary>
        /// A copy of the row with a copy of its value; without the wavelengths when told so
        /// </summary>
        public ResultRow Clone(bool withoutWavelengths)
        {
            // MemberwiseClone shares every reference. Replacing SampleGroups and Value keeps edits
            // to the clone's list or value off the original, while Plate, Well, Sample and
            // Replicate stay shared.
            var clone = (ResultRow)MemberwiseClone();
            clone.SampleGroups = new List<SampleGroup>(SampleGroups);
            clone.Value = Value?.Clone();
            if (withoutWavelengths)
            {
                clone.ExcitationWavelength = 0;
                clone.EmissionWavelength = 0;
            }

            return clone;
        }

        /// <summary>
        /// A plain row with the fields and a copy of the value of this one, with or without its ResultId
        /// </summary>
        public ResultRow CloneBase(bool cloneResultId)
        {
            var clone = new ResultRow();
            CopyTo(clone, cloneResultId);
            return clone;
        }

        /// <summary>
        /// Disabled and Saturated take precedence, and the value is not inspected when either is
        /// set. Otherwise a finite value gives Valid|Calculated|Calculateable (7), and a missing,
        /// NaN or infinite value gives 0.
        /// </summary>
        public ResultRowState BasicValueCheck()
        {
            if (Disabled || Saturated)
            {
                return (Disabled ? ResultRowState.Disabled : 0) | (Saturated ? ResultRowState.Saturated : 0);
            }

            return Value != null && !double.IsNaN(Value.Value) && !double.IsInfinity(Value.Value) ? ResultRowState.Valid | ResultRowState.Calculated | ResultRowState.Calculateable : 0;
        }

        /// <summary>
        /// The state of a calculation over this row and the other one; a missing other row is not usable
        /// </summary>
        public ResultRowState BasicValueCheck(ResultRow other)
        {
            if (other == null)
            {
                return 0;
            }

            var state = BasicValueCheck();
            var otherState = other.BasicValueCheck();
            // Disabled and Saturated come through from either row, but the usable flags survive
            // only when both rows have them. For example, this row valid (7) and the other
            // saturated (16) gives (23 & 24) | (7 & 16) = 16.
            return (state | otherState) & (ResultRowState.Disabled | ResultRowState.Saturated) | (state & otherState);
        }

        /// <summary>
        /// Any field not listed, including the value fields, falls to Value.Value, and a row
        /// without a value gives NaN.
        /// </summary>
        public double GetValue(ResultField field)
        {
            switch (field)
            {
                case ResultField.ParentValue:
                    return ParentValue;
                case ResultField.Concentration:
                    return Concentration;
                case ResultField.DilutionFactor:
                    return DilutionFactor;
                case ResultField.MeasurementTime:
                    return MeasurementTime;
                default:
                    return Value?.Value ?? double.NaN;
            }
        }

        /// <summary>
        /// Passing withResultId as false sets the target's ResultId to null instead of leaving the
        /// target's old one.
        /// </summary>
        private void CopyTo(ResultRow target, bool withResultId)
        {
            target.Id = Id;
            target.ResultId = withResultId ? ResultId : null;
            target.Plate = Plate;
            target.Well = Well;
            target.Sample = Sample;
            target.Replicate = Replicate;
            target.SampleGroups = new List<SampleGroup>(SampleGroups);
            target.SpecificBlank = SpecificBlank;
            target.IsSpecificBlank = IsSpecificBlank;
            target.Concentration = Concentration;
            target.DilutionFactor = DilutionFactor;
            target.MeasurementTime = MeasurementTime;
            target.ParentValue = ParentValue;
            target.ExcitationWavelength = ExcitationWavelength;
            target.EmissionWavelength = EmissionWavelength;
            target.Iteration = Iteration;
            target.WellPointX = WellPointX;
            target.WellPointY = WellPointY;
            target.Disabled = Disabled;
            target.Saturated = Saturated;
            target.Value = Value?.Clone();
        }
    }

    /// <summary>
    /// The members are powers of two, so BasicValueCheck can OR several states into one value.
    /// </summary>
    [Flags]
    public enum ResultRowState
    {
        Valid = 1,
        Calculated = 2,
        Calculateable = 4,
        Disabled = 8,
        Saturated = 16
    }

    public class ÜberValue
    {
        /// <summary>
        /// A new ÜberValue holds NaN, so a row with it fails BasicValueCheck until a value is
        /// assigned.
        /// </summary>
        public double Value { get; set; } = double.NaN;
        public ResultValueTypes ResultValueType { get; set; }
        public string Unit { get; set; }

        public ÜberValue Clone()
        {
            // A shallow copy is enough here because the members are a double, an enum and a
            // string.
            return (ÜberValue)MemberwiseClone();
        }
    }

    public enum ResultValueTypes
    {
        None,
        Value,
        Normal,
        Numeric,
        Decimal,
        Raw,
        Ratio,
        Rate,
        Time,
        Concentration,
        AverageValue,
        Absorption,
        String,
        ExpressionXFactor
    }
}
