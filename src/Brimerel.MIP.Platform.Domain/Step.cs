using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// A step of a protocol; Parent is the step it is nested under
    /// </summary>
    public class Step
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public Step Parent { get; set; }
        public int OrderNumber { get; set; }

        /// <summary>
        /// The fields that the step's results offer to formula variables
        /// </summary>
        public List<ResultField> ResultFields { get; set; } = new List<ResultField> { ResultField.Value };

        public bool HasStepTypeAsAncestorOrSelf(Type type)
        {
            for (var step = this; step != null; step = step.Parent)
            {
                if (type.IsInstanceOfType(step))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// A field of a result row that a formula variable reads
    /// </summary>
    public enum ResultField
    {
        NotDefined,
        Value,
        ParentValue,
        Concentration,
        DilutionFactor,
        MeasurementTime
    }

    public enum MeasurementSuperTechnologyType
    {
        Base,
        Photometric,
        Fluorometric,
        Luminometric,
        TimeResolvedFluorometric,
        AlphaScreen
    }

    /// <summary>
    /// One value measured in a well
    /// </summary>
    public class Result
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Well Well { get; set; }
        public double RelativeMeasurementTime { get; set; }
        public double MeasurementValue { get; set; }
        public int ExcitationWavelength { get; set; }
        public int EmissionWavelength { get; set; }
        public int Iteration { get; set; }
        public int WellPointX { get; set; }
        public int WellPointY { get; set; }
        public bool Disabled { get; set; }
        public bool Saturation { get; set; }
    }
}
