/*
 * Combines two ResultItems into one using a two-argument evaluator over a left and a right field;
 * CanHandle reports whether an item is accepted, and Merge returns errors through an out string.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.CustomFormula
{
    public interface IDataMerger
    {
        Func<double, double, double> Evaluator { get; }
        ResultField LeftField { get; }
        ResultField RightField { get; }
        bool CanHandle(ResultItem item);
        ResultItem Merge(ResultItem leftItem, ResultItem rightItem, out string error);
    }
}
