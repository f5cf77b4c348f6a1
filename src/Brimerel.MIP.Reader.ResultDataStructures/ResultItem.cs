using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// The results of a step with what they are; a null WavelengthInfo means the data is not ready
    /// </summary>
    public class ResultItem
    {
        public List<ResultRow> ResultData { get; set; } = new List<ResultRow>();
        public WavelengthInfo WavelengthInfo { get; set; }
        public bool IsKinetic { get; set; }
        public bool IsMultipoint { get; set; }
        public bool IsPolarization { get; set; }
        public ResultDataType ResultDataType { get; set; }
        public MeasurementSuperTechnologyType TechnologyType { get; set; }

        /// <summary>
        /// Values of the expressions that a quality control step evaluated, by expression
        /// </summary>
        public Dictionary<string, List<double>> CalculatedExpressions { get; } = new Dictionary<string, List<double>>();

        public bool IsSpectral => WavelengthInfo?.IsSpectrum == true;

        public bool IsMultiWavelength => WavelengthInfo?.IsMultiWavelength == true;

        /// <summary>
        /// Adds the flag of a data type; NotInitialized clears them. The data type leaves IsKinetic as it is
        /// </summary>
        public void SetResultDataType(ResultDataType type, bool changeIsKineticFlag = true)
        {
            ResultDataType = type == ResultDataType.NotInitialized ? type : ResultDataType | type;
        }
    }
}
