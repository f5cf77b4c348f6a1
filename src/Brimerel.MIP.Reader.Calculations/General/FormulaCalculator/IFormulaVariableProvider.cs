/*
 * Read-only access to formula variables: list them and their symbols, expose the parent result
 * item, look them up by name, return their data rows, and remove them by name.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.General.FormulaCalculator
{
    public interface IFormulaVariableProvider
    {
        IList<FormulaVariable> Variables { get; }
        IList<string> VariableSymbols { get; }
        ResultItem ParentItem { get; }
        bool IsVariable(string name);
        List<ResultRow> GetData(string variableName);
        FormulaVariable GetVariable(string name);
        void RemoveVariable(string name);
    }
}
