/*
 * Checks a list of formula variables against the result tree, sample groups and plate layout. The
 * flags passed in select which checks run. Name checks cover the whole list first, and if they
 * fail nothing else is checked. Otherwise every variable runs through a chain of checks that stops
 * at its first failure, and errors from all variables are gathered with their list index. The
 * source-data check produces the ResultItem that the wavelength check uses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations.Resources;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.General
{
    public class FormulaVariableValidator
    {
        /// <summary>
        /// Combination of FormulaValidationFlags that HasFlag tests before each check.
        /// </summary>
        private FormulaValidationFlags _flags;
        /// <summary>
        /// With no argument, every check is enabled.
        /// </summary>
        public FormulaVariableValidator() : this(FormulaValidationFlags.All)
        {}
        public FormulaVariableValidator(FormulaValidationFlags flags)
        {
            _flags = flags;
        }

        public bool Validate(CustomFormula cf,
            IList<FormulaVariable> variables,
            ResultTree resultTree,
            List<SampleGroup> sampleGroups,
            PlateLayout plateLayout,
            out List<VariableError> errors)
        {
            errors = new List<VariableError>();
            // A name failure returns only the name errors; no per-variable checks run.
            if (!ValidateNames(variables, errors))
            {
                return false;
            }

            // Each variable is checked even after an earlier one fails, so errors collects entries
            // for every failing index.
            for (var i = 0; i < variables.Count; i++)
            {
                Validate(cf, variables[i], i, resultTree, sampleGroups, plateLayout, errors);
            }
           
            // Success means no errors were added by any variable.
            return errors.Count == 0;
        }

        private bool ValidateNames(IList<FormulaVariable> variables, List<VariableError> errors)
        {
            if (!HasFlag(FormulaValidationFlags.Name))
            {
                return true;
            }

            // An empty list passes. The regex comes from the first variable's GetNameRegex for
            // StepType.CustomFormula and is applied to every name.
            var firstVariable = variables.FirstOrDefault();
            if (firstVariable == null)
            {
                return true;
            }

            var regex = firstVariable.GetNameRegex(StepType.CustomFormula);
            var names = variables.Select(x => x.Name).ToList();
          

            // Syntax is checked only when there are no duplicates.
            return CheckDuplicateNames(names, errors) &&
                   CheckNameSyntax(names, regex, errors);
        }

        private bool CheckDuplicateNames(List<string> names, List<VariableError> errors)
        {
            // Names are grouped with the default string comparer, so the match is exact and
            // case-sensitive.
            var duplicateNames = names.GroupBy(x => x).Where(g => g.Count() > 1).Select(x => x.Key);
            if (duplicateNames.Count() == 0)
            {
                return true;
            }

            // Only the first duplicated name is reported, and the error has no CollectionIndex.
            errors.Add(new VariableError
            {
                Message = string.Format(Resources.Calculations.CustomFormulaDuplicateVariable, duplicateNames.First())
            });
            return false;
        }

        private bool CheckNameSyntax(List<string> names, Regex regex, List<VariableError> errors)
        {
            var range = Enumerable.Range(0, names.Count);
            // Example: names ["a", "", "b", null] give indices 1 and 3, and one error is added for
            // each.
            var emptyNameIndices = range.Where(i => string.IsNullOrEmpty(names[i]));
            
            //check empty names
            if (emptyNameIndices.Count() > 0)
            {
                var emptyErrors = emptyNameIndices.Select(i => new VariableError
                {
                    CollectionIndex = i,
                    Message = Resources.Calculations.CustomFormulaEmptyVariable
                });
                errors.AddRange(emptyErrors);
                return false;
            }


            //check name syntax
            var invalidNameIndices = range.Where(i => !regex.IsMatch(names[i]));
            // The regex runs only after empty names are ruled out, so it never sees null.
            if (invalidNameIndices.Count() > 0)
            {
                var invalidErrors = invalidNameIndices.Select(i => new VariableError
                {
                    CollectionIndex = i,
                    Message = string.Format(Resources.Calculations.CustomFormulaInvalidVariableName, names[i])
                });
                errors.AddRange(invalidErrors);
                return false;
            }

            return true;
        }

        private bool Validate(CustomFormula cf,
            FormulaVariable variable, 
            int index,
            ResultTree resultTree,
            List<SampleGroup> sampleGroups,
            PlateLayout plateLayout,
            List<VariableError> errors)
        {
            ResultItem resultItem;
            // The order matters: ValidateSourceData sets resultItem, which ValidateWavelengths
            // reads. With the DataSource flag off, resultItem stays null and the wavelength check
            // passes. Short-circuiting means each variable adds at most one error.
            return ValidateSourceData(cf, variable, index, resultTree, out resultItem, errors) &&
                   ValidateResultField(variable, index, errors) &&
                   ValidateWavelengths(variable, index, resultItem, errors) &&
                   ValidateSampleAndReplicate(variable, index, sampleGroups, plateLayout, errors);
        }


        private bool ValidateSourceData(CustomFormula cf,
            FormulaVariable variable,
            int index,
            ResultTree resultTree, 
            out ResultItem resultItem,
            List<VariableError> errors)
        {
            resultItem = null;
            if (!HasFlag(FormulaValidationFlags.DataSource))
            {
                return true;
            }

            var step = variable.DataSourceStep;
            if (step == null)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = string.Format(Resources.Calculations.CustomFormulaNoSourceStep, variable.Name)
                });
                
                return false;
            }

            //look up source step
            var node = resultTree.TraverseTree(n => n.Step?.Id == step.Id ? n : null) as ResultTreeNode;
            // The tree search matches on step Id. A missing node, calculation or node step all
            // give the same not-found error, tagged with the StepId.
            if (node?.Calculation == null || node.Step == null)
            {
                errors.Add(new VariableError
                {
                    StepId = step.Id,
                    CollectionIndex = index,
                    Message = 
                        string.Format(Resources.Calculations.CustomFormulaSourceStepNotFound, step.Name, variable.Name)
                });

                return false;
            }

            // A result step under the same parent as the formula step must not come after it.
            // Example: formula OrderNumber 3 with source 5 fails; source 2 passes; a source under
            // a different parent is not order-checked.
            var cfResultStepLocalDependency = (step.IsResultStep() && step.Parent == cf.Step.Parent);
            var stepOrderNumberFailure = (step.OrderNumber > cf.Step.OrderNumber);

            if (cfResultStepLocalDependency && stepOrderNumberFailure)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = Resources.Calculations.CustomFormulaSourceStepOrderNumber
                });

                return false;
            }


            // resultItem is assigned before ValidateResultItem, so it is set even when that check
            // fails.
            resultItem = node.Calculation.Item;
            return ValidateResultItem(variable, index, resultItem, errors);
        }


        private bool ValidateResultItem(FormulaVariable variable, int index, ResultItem item, List<VariableError> errors)
        {
            // A null WavelengthInfo is reported as data not ready. Multipoint items are rejected
            // next.
            if (item.WavelengthInfo == null)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = string.Format(Resources.Calculations.CustomFormulaDataNotReady, variable.Name, variable.DataSourceStep.Name)
                });
                return false;
            }
            else if (item.IsMultipoint)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = string.Format(Resources.Calculations.CustomFormulaMultipointNotSupported, variable.Name)
                });
                return false;
            }

            return true;
        }


        private bool ValidateResultField(FormulaVariable variable, int index, List<VariableError> errors)
        {
            if (!HasFlag(FormulaValidationFlags.Field))
            {
                return true;
            }

            // This repeats the missing-step check so it still applies when the DataSource flag is
            // off. With both flags on, the DataSource check fails first and stops the chain.
            if (variable.DataSourceStep == null)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = string.Format(Resources.Calculations.CustomFormulaNoSourceStep, variable.Name)
                });
                return false;
            }

            // The variable's Field must appear in the source step's ResultFields.
            var fieldExists = variable.DataSourceStep.ResultFields.Contains(variable.Field);
            if (!fieldExists)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = string.Format(Resources.Calculations.CustomFormulaFieldNotFound, variable.Field,
                        variable.DataSourceStep.Name, variable.Name)
                });
                return false;
            }

            return true;
        }

        
        private bool ValidateWavelengths(FormulaVariable variable, int index, ResultItem resultItem,
            List<VariableError> errors)
        {
            if (!HasFlag(FormulaValidationFlags.Wavelengths) || resultItem == null)
            {
                return true;
            }
            
            var wavelengthPairs = resultItem.WavelengthInfo.ToWavelengthPairList();
            // A missing wavelength is treated as 0, and the pair is accepted only if it exactly
            // matches one of the item's pairs.
            var selectedWavelengthPair = new ResultDataStructures.WavelengthPair(variable.ExcitationWavelength ?? 0,
                variable.EmissionWavelength ?? 0);

            if (wavelengthPairs.Any(x => x.Ex == selectedWavelengthPair.Ex && x.Em == selectedWavelengthPair.Em))
            {
                return true;
            }
            
            // Example: the item offers (485,520) and the variable has Ex 485 with no Em. (485,0)
            // does not match, so the excitation-only message applies.
            var hasEmissionWavelength = selectedWavelengthPair.Em != 0;
            var hasExcitationWavelength = selectedWavelengthPair.Ex != 0;
            string error = null;
            if (hasEmissionWavelength && hasExcitationWavelength)
            {
                error = string.Format(Brimerel.MIP.Reader.Calculations.Resources.Calculations.CustomFormulaInvalidWavelengthPair, 
                    variable.DataSourceStep.Name, variable.ExcitationWavelength.Value, variable.EmissionWavelength.Value, variable.Name);
            }
            else if (hasEmissionWavelength && !hasExcitationWavelength)
            {
                error = string.Format(Brimerel.MIP.Reader.Calculations.Resources.Calculations.CustomFormulaInvalidEmissionWavelength,
                    variable.DataSourceStep.Name, variable.EmissionWavelength.Value, variable.Name);
            }
            else if (hasExcitationWavelength && !hasEmissionWavelength)
            {
                error = string.Format(Brimerel.MIP.Reader.Calculations.Resources.Calculations.CustomFormulaInvalidExcitationWavelength,
                    variable.DataSourceStep.Name, variable.ExcitationWavelength.Value, variable.Name);
            }
            else if (wavelengthPairs.Count > 1)
            {
                error = string.Format(Resources.Calculations.CustomFormulaWavelengthNotSelected, variable.Name);
            }
           
            var isValid = string.IsNullOrEmpty(error);
            if (!isValid)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = error
                });
            }

            return isValid;
        }

        private bool ValidateSampleAndReplicate(FormulaVariable variable, int index, List<SampleGroup> sampleGroups, PlateLayout plateLayout,
            List<VariableError> errors)
        {
            if (!HasFlag(FormulaValidationFlags.SampleReplicate))
            {
                return true;
            }
            string error;
            // The helper's message is stored under this variable's index.
            var isValid = CalculationValidationHelper.ValidateSampleAndReplicate(variable, sampleGroups, plateLayout, out error);
            if (!isValid)
            {
                errors.Add(new VariableError
                {
                    CollectionIndex = index,
                    Message = error
                });
            }
            return isValid;
        }

        private bool HasFlag(FormulaValidationFlags flag)
        {
            // True only when every bit of flag is present in _flags; for None it is always true.
            return (flag == (flag & _flags));
        }
    }
}
