/*
 * Checks whether a QC rule is complete and builds its display texts from the subject, the
 * comparison and the formula strings. IsRuleComplete asks for the fields that GetQCRuleString
 * later prints. Both choose among the limit fields by comparison, the printing side through
 * Describe. The wildcard checks only look for text inside XFactor.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// A rule of a quality control step. Factors and limits are formulas over the QC variables;
    /// a factor with a wildcard variable ("[*]", "[* SET]" or "[sample *]") makes the rule generic
    /// </summary>
    public class QCItem
    {
        public QCSubject QCSubject { get; set; }
        public QCComparison Comparison { get; set; }
        public string XFactor { get; set; }
        public string YFactor { get; set; }
        public string LowerLimit { get; set; }
        public string UpperLimit { get; set; }
        public string CenterPoint { get; set; }
        public string MaxDeviation { get; set; }
        public string R2Limit { get; set; }
        public string TextPassed { get; set; }
        public string TextFailed { get; set; }
        public System.Drawing.Color ColorPassed { get; set; }
        public System.Drawing.Color ColorFailed { get; set; }

        public bool IsRuleComplete()
        {
            // The first switch checks the subject's own fields; R2 and Order rules end here, and
            // the others go on to the limit check.
            switch (QCSubject)
            {
                case QCSubject.R2:
                    return !IsBlank(R2Limit);
                case QCSubject.Order:
                    // Order is complete once XFactor yields at least one item; a null or blank
                    // XFactor yields none.
                    return GetQCOrderItems().Any();
                case QCSubject.WellSampleValue:
                    // A well sample value rule needs no factor and goes straight to the limit
                    // check.
                    break;
                case QCSubject.TwoSampleAbsDiff:
                    if (IsBlank(XFactor) || IsBlank(YFactor))
                    {
                        return false;
                    }

                    break;
                default:
                    if (IsBlank(XFactor))
                    {
                        return false;
                    }

                    break;
            }

            // Example: AverageValue with XFactor '[A]', Inside, LowerLimit '1' and a blank
            // UpperLimit is incomplete.
            switch (Comparison)
            {
                case QCComparison.Greater:
                case QCComparison.GreaterOrEqual:
                    return !IsBlank(LowerLimit);
                case QCComparison.Smaller:
                case QCComparison.SmallerOrEqual:
                    return !IsBlank(UpperLimit);
                case QCComparison.Inside:
                case QCComparison.InsideOrEqual:
                    return !IsBlank(LowerLimit) && !IsBlank(UpperLimit);
                default:
                    // The deviation comparisons need a center point and a maximum deviation.
                    return !IsBlank(CenterPoint) && !IsBlank(MaxDeviation);
            }
        }

        public string GetQCRuleString()
        {
            switch (QCSubject)
            {
                case QCSubject.R2:
                    // R2 and Order ignore the comparison, and R2 always prints '>='.
                    return string.Format("{0} >= {1}", QCSubject.Translate(), R2Limit);
                case QCSubject.Order:
                    return string.Format("{0} {1}", QCSubject.Translate(), XFactor);
                case QCSubject.TwoSampleAbsDiff:
                    return string.Format("{0} {1}, {2} {3}", QCSubject.Translate(), XFactor, YFactor, Describe(LowerLimit, UpperLimit, CenterPoint, MaxDeviation));
                default:
                    // Example: AverageValue, XFactor '[A]', Greater and LowerLimit '0.5' give
                    // 'Average [A] > 0.5'.
                    return string.Format("{0} {1} {2}", QCSubject.Translate(), XFactor, Describe(LowerLimit, UpperLimit, CenterPoint, MaxDeviation));
            }
        }

        public string GetComparisonString(double lower, double upper, double center, double delta, double value)
        {
            // Numbers are formatted with the current culture by double.ToString().
            return Describe(lower.ToString(), upper.ToString(), center.ToString(), delta.ToString());
        }

        public bool IsRuleGeneric()
        {
            return XFactor.IsFormulaGeneric();
        }

        /// <summary>
        /// Gives the same answer as IsRuleAllSamples.
        /// </summary>
        public bool IsScopeAllSamples()
        {
            return IsRuleAllSamples();
        }

        /// <summary>
        /// A null XFactor makes both wildcard checks false.
        /// </summary>
        public bool IsRuleAllSamples()
        {
            return XFactor != null && XFactor.Contains(ReaderCommonHelpers.ToAllReplicatesVariableName(ReaderCommonHelpers.Wildcard));
        }

        public bool IsRuleEachReplicateOfAllSamples()
        {
            return XFactor != null && XFactor.Contains(ReaderCommonHelpers.Wildcard.ToVariableName());
        }

        /// <summary>
        /// The sample of a rule over each replicate of one sample ("[sample *]"), or null
        /// </summary>
        public string GetSampleNameForGenericReplicate()
        {
            // If the wildcard is '*' as in the summary, XFactor '[Std1 *] / 2' gives end 5 at '
            // *]', start 0 at the '[' before it, and the name 'Std1'; no match, or no '[' before
            // it, gives null.
            var end = XFactor == null ? -1 : XFactor.IndexOf(" " + ReaderCommonHelpers.Wildcard + "]");
            var start = end < 0 ? -1 : XFactor.LastIndexOf('[', end);
            return start < 0 ? null : XFactor.Substring(start + 1, end - start - 1);
        }

        /// <summary>
        /// The formulas of an order rule, "a &lt; b &lt; c", which must be strictly ascending
        /// </summary>
        public IEnumerable<string> GetQCOrderItems()
        {
            // 'a < b < c' splits into 'a', 'b' and 'c' in that order; pieces that are empty after
            // trimming, as from '<<' or a trailing '<', are dropped.
            return (XFactor ?? string.Empty).Split('<').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        private static bool IsBlank(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        private string Describe(string lower, string upper, string center, string delta)
        {
            switch (Comparison)
            {
                case QCComparison.Greater:
                    return "> " + lower;
                case QCComparison.GreaterOrEqual:
                    return ">= " + lower;
                case QCComparison.Smaller:
                    return "< " + upper;
                case QCComparison.SmallerOrEqual:
                    return "<= " + upper;
                case QCComparison.Inside:
                case QCComparison.InsideOrEqual:
                    return lower + " - " + upper;
                default:
                    // A center of 10 and a deviation of 5 render as '10 ± 5%'.
                    return center + " ± " + delta + "%";
            }
        }
    }
}
