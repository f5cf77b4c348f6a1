/*
 * Holds a group's R² value for checking against a QC limit.
 */
namespace Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl
{
    public class R2Object
    {
        public double R2Value { get; set; }
        public string GroupName { get; set; }

    }
}
