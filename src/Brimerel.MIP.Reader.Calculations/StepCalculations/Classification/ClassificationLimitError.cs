/*
 * Carries an error message and a collection index, which the constructor presets to -1 until a
 * caller assigns another value.
 */
namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Classification
{
    public class ClassificationLimitError
    {
        public ClassificationLimitError()
        {
            CollectionIndex = -1;
        }
        public string Message { get; set; }

        public int CollectionIndex { get; set; }
    }
}
