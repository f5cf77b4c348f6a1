/*
 * Checks quality control rules against the result data of the parent item. RetrieveStepParameters
 * stores the wavelengths and QC items. When any item tests the R-squared factor, it also collects
 * each curve fit's R² from the parent CurveFitBase calculation, paired with the standard group's
 * name. Calculate first resets Item, then rejects kinetic, spectral, multipoint or
 * calculated-result parent data with configuration errors. Otherwise it lets QCItemEvaluator fill
 * Item's rows and expressions, turns the rule errors it collects into ValidationErrors, and
 * reports success only when no error was added.
 */
namespace Brimerel.MIP.Reader.Calculations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Calculations.Resources;
    using Brimerel.MIP.Reader.Calculations.StepCalculations.QualityControl;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>
    /// This class represents a QualityControl calculation. Source values are evaluated with defined expressions as QCItems. The method Calculate validates quality 
    /// control rules in the source data and adds validations errors to the step if a rule is violated.
    /// </summary>
    public class QualityControl : CalculationBase
    {
        #region Fields

        /// <summary>
        /// Passed unchanged to the evaluator; null is allowed.
        /// </summary>
        private Int32? _excitationWavelength;

        private Int32? _emissionWavelength;

        private IEnumerable<QCItem> _qcItems = new List<QCItem>();

        private QCItemEvaluator _qcItemEvaluator = new QCItemEvaluator();

        /// <summary>
        /// Holds one entry per curve fit key and is rebuilt on every RetrieveStepParameters call.
        /// </summary>
        private List<R2Object> _r2Values = new List<R2Object>();

        #endregion Fields

        #region Public Methods and Operators

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void RetrieveStepParameters(ResultTree tree)
        {
            base.RetrieveStepParameters(tree);

            var step = (QualityControlStep)this.Step;
            _excitationWavelength = step.ExcitationWavelength;
            _emissionWavelength = step.EmissionWavelength;
            _qcItems = step.QCItems;
            _qcItemEvaluator.StepName = step.Name;
            // Cleared first so repeated parameter retrieval does not pile up old R² entries.
            _r2Values.Clear();
            if (_qcItems.Any(q => q.QCSubject == QCSubject.RSquaredFactor))
            {
                Func<ResultTreeNode, ICalculation> func = node =>
                    {
                        // Matches only this step's node, and only when the parent node's
                        // calculation is a curve fit; that parent calculation is returned.
                        if (node.Step == null || node.Step.Id != step.Id || node.Parent == null || !(node.Parent.Calculation is CurveFitBase))
                        {
                            return null;
                        }
                        return node.Parent.Calculation;
                    };

                var calc = tree.TraverseTree(func) as CurveFitBase;
                if (calc != null)
                {
                    foreach (var key in calc.CurveFits.Keys)
                    {
                        string name = string.Empty;

                        // The group name stays empty when the key has no standard rows or the
                        // first standard row lacks a group with that id.
                        if (calc.StandardRows.ContainsKey(key))
                        {
                            var rsOfStandard = calc.StandardRows[key].FirstOrDefault();
                            if (rsOfStandard != null && rsOfStandard.SampleGroups.Any(g => g.Id == key))
                            {
                                name = rsOfStandard.SampleGroups.First(g => g.Id == key).Name;
                            }
                        }

                        this._r2Values.Add(new R2Object { GroupName = name, R2Value = calc.CurveFits[key].RSquared });
                    }
                }
            }
            Item.SetResultDataType(ResultDataType.StepCalculation);
        }

        public override bool Calculate()
        {
            // Reset before the checks, so a rejected run leaves Item empty.
            ResetResultItem();
            if (ParentItem.IsKinetic || ParentItem.IsSpectral || ParentItem.IsMultipoint)
            {
                Errors.Add(
               new ValidationError
               {
                   Category = ValidationErrorCategory.Configuration,
                   Severity = Severity.Error,
                   StepId = this.Step.Id,
                   Property = "ParentItem",
                   Message = Resources.Calculations.QCSourceNotValid
               });
            }
            else if (ParentItem.ResultDataType.HasFlag(ResultDataType.CalculatedResult))
            {
                Errors.Add(
           new ValidationError
           {
               Category = ValidationErrorCategory.Configuration,
               Severity = Severity.Error,
               StepId = this.Step.Id,
               Property = "ParentItem",
               Message = Resources.Calculations.GeneralDataIncompatible
           });
            }
            else if (ParentItem.ResultData.Count > 0)
            {
                var errors = new List<QCItemError>();

                // The evaluator writes straight into Item.ResultData and
                // Item.CalculatedExpressions and appends rule failures to errors.
                _qcItemEvaluator.Evaluate(_qcItems, ParentItem.ResultData, _excitationWavelength, _emissionWavelength, Item.ResultData, Item.CalculatedExpressions, errors, _r2Values);

                Errors.AddRange(errors.Select(x => new ValidationError
                {
                    StepId = Step.Id,
                    Category = ValidationErrorCategory.Configuration,
                    CollectionIndex = x.RuleIndex,
                    Message = FormatMessage(x.Message, false, x.OriginalError, x.Rule, x.Formula, x.VariableName),
                    Property = "QCItems",
                    Severity = Severity.Error
                }));
            }

            return Errors.Count == 0;
        }

        /// <summary>
        /// This overload always returns false; only the parameterless Calculate does any work.
        /// </summary>
        public override bool Calculate(List<ResultRow> sourceRows, ResultItem targetItem)
        {
            return false;
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// In debug format, each non-blank part gets its label and the parts are joined by single
        /// spaces with the ends trimmed; otherwise the message passes through as given.
        /// </summary>
        private static string FormatMessage(string message, bool useDebugFormat =false, string originalMessage = null, string rule = null, string formula = null, string variableName = null)
        {
            if (useDebugFormat)
            {
                var messageBuilder = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(message))
                {
                    messageBuilder.AppendFormat(Resources.Calculations.QCMessageLabel, originalMessage);
                }
                if (!string.IsNullOrWhiteSpace(rule))
                {
                    messageBuilder.Append(' ');
                    messageBuilder.AppendFormat(Resources.Calculations.QCRuleLabel, rule);
                }
                if (!string.IsNullOrWhiteSpace(formula))
                {
                    messageBuilder.Append(' ');
                    messageBuilder.AppendFormat(Resources.Calculations.QCFormulaLabel, formula);
                }
                if (!string.IsNullOrWhiteSpace(variableName))
                {
                    messageBuilder.Append(' ');
                    messageBuilder.AppendFormat(Resources.Calculations.QCVariableNameLabel, variableName);
                }
                return messageBuilder.ToString().Trim();
            }

            return message;
        }

        /// <summary>
        /// Also restores Item to a non-kinetic, non-multipoint step calculation with a fresh
        /// WavelengthInfo, undoing any flags copied from earlier data.
        /// </summary>
        private void ResetResultItem()
        {
            Errors.Clear();
            Item.ResultData.Clear();
            Item.CalculatedExpressions.Clear();
            Item.IsKinetic = false;
            Item.IsMultipoint = false;
            Item.ResultDataType = ResultDataType.StepCalculation;
            Item.WavelengthInfo = new WavelengthInfo();
        }

        #endregion Methods
    }
}
