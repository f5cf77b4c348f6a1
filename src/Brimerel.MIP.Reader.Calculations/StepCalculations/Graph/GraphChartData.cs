using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Graph
{
    /// <summary>
    /// GraphChartData
    /// </summary>
    public class GraphChartData : IGraphChartData
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="series">Series name</param>
        /// <param name="x">x value</param>
        /// <param name="y">y value</param>
        public GraphChartData(string series, object x, double y)
        {
            // X is kept as object so a point can carry any kind of axis value, while Y is always a
            // double; all three values are fixed once constructed.
            SeriesName = series;
            XValue = x;
            YValue = y;
        }

        /// <summary>
        /// Gets the name of the series
        /// </summary>
        public string SeriesName { get; private set; }

        /// <summary>
        /// Gets the Y value of the data point
        /// </summary>
        public double YValue { get; private set; }

        /// <summary>
        /// Gets the X Value of the data point
        /// </summary>
        public object XValue { get; private set; }
    }
}
