namespace Brimerel.MIP.Reader.Calculations
{
    public partial class BlankSubtraction
    {
        /// <summary>
        /// Blank subtraction of fluorescence polarization channels
        /// </summary>
        private void CalculateFluoroPolarization()
        {
            // No step of this library produces polarization data (RawMeasurement sets IsPolarization to false), so there is nothing to subtract here.
        }
    }
}
