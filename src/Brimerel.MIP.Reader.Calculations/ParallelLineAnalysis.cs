/*
 * Declares a calculation step whose two Calculate overloads do no work and report success by
 * returning true.
 */
namespace Brimerel.MIP.Reader.Calculations
{
    public class ParallelLineAnalysis : CalculationBase
    {
        public override bool Calculate()
        {
            return true;
        }

        public override bool Calculate(System.Collections.Generic.List<ResultDataStructures.ResultRow> rows, ResultDataStructures.ResultItem targetItem)
        {
            return true;
        }
    }
}
