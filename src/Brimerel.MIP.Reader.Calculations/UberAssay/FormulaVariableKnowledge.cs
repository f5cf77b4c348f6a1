using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.Calculations.UberAssay
{
    public static class FormulaVariableKnowledge
    {
        /// <summary>
        /// True when the variable reads a field of the rows other than their value
        /// </summary>
        public static bool IsResultFieldRelevant(this FormulaVariable variable)
        {
            // NotDefined counts like Value, so a variable with no field set reads the row values.
            return variable.Field != ResultField.Value && variable.Field != ResultField.NotDefined;
        }
    }
}
