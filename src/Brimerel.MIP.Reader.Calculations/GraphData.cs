/*
 * Plain container of plotting arrays for curves and standard points, two log-axis warning flags,
 * and fixed read-only indices X = 0 and Y = 1.
 */
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
	public class GraphData : IGraphData
	{
		public double[,] InterpolationCurve { get; set; }
		public double[,] ExtrapolationCurve { get; set; }
		public double[,] StandardAverages { get; set; }
		public double[,] StandardReplicates { get; set; }

		public bool LogYWarning { get; set; }
		public bool LogXWarning { get; set; }

		public static readonly int X = 0;
		public static readonly int Y = 1;
	}
}
