/*
 * Data holder describing one quality-control error: message, rule, formula and variable details.
 */
namespace Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl
{
	public class QCItemError
	{
		public QCItemError()
		{
			// Starts at -1 until a rule index is set.
			RuleIndex = -1;
		}
		public string Message { get; set; }
		public string OriginalError { get; set; }
		public string Rule { get; set; }
		public string Formula { get; set; }
		public string VariableName { get; set; }
		public int RuleIndex { get; set; }
	}
}
