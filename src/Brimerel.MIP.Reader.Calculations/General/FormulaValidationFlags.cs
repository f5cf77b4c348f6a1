/*
 * Bit flags that choose which formula-variable checks run; All (31) is the five single bits
 * together.
 */
using System;

namespace Brimerel.MIP.Reader.Calculations.General
{
    [Flags]
    public enum FormulaValidationFlags
    {
        None = 0,
        Name = 1,
        DataSource = 2,
        Wavelengths = 4,
        Field = 8,
        SampleReplicate = 16,
        All = 31
    }
}
