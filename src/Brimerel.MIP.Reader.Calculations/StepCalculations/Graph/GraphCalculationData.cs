using System.Collections.Generic;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Graph
{
    /// <summary>
    /// GraphCalculationData
    /// </summary>
    public class GraphCalculationData : IGraphCalculationData
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public GraphCalculationData()
        {
            // A new instance exposes an empty sequence rather than null, so callers can enumerate
            // Data before anything is assigned.
            Data = new List<IGraphChartData>();
        }

        /// <summary>
        /// Gets or sets the GraphType
        /// </summary>
        public GraphCalculationType GraphType { get; set; }

        /// <summary>
        /// Gets or sets the collection of graph data points
        /// </summary>
        public IEnumerable<IGraphChartData> Data { get; set; }
    }
}
