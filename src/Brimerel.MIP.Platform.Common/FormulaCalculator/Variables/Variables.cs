namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Variables
{
    // Imported by the variable providers and operands of the custom formula calculation;
    // the variable tokenizers live with their callers, so nothing is declared here.
}
