namespace Brimerel.MIP.Reader.Calculations
{
    public class ParallelLineAnalysis : CalculationBase
    {
        public override bool Calculate()
        {
            return true;
        }
    }
}
