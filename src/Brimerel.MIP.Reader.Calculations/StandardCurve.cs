/*
 * Converts measured signals into concentrations through per-group standard curve fits, optionally
 * fitting the points of a saved curve instead of the plate's own standards. In saved-curve mode
 * Calculate turns the saved points into synthetic rows, with points of equal concentration sharing
 * one sample, and hands them to the base calculation together with the usable measured rows.
 * FillTargetRows inverts each group's fit from CurveFits and records every converted row in
 * TargetRows, but shows only the non-synthetic ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations
{
	public class StandardCurve : CurveFitBase, IStandardCurveCalculation
	{
		/// <summary>
		/// Keyed by fit group Id; holds every converted row, synthetic ones included, and is
		/// emptied at the start of each Calculate.
		/// </summary>
		public Dictionary<Guid, List<CurveFitResultRow>> TargetRows { get; set; }

		public Curve SavedCurve { get; set; }
		public bool UseSavedCurve { get; set; }

		public StandardCurve() : base()
		{
			TargetRows = new Dictionary<Guid, List<CurveFitResultRow>>();
		}

		public override void RetrieveStepParameters(ResultTree tree)
		{
			base.RetrieveStepParameters(tree);

			// When the step is not a standard curve step, the saved-curve settings keep whatever
			// values they already had.
			var curveStep = Step as StandardCurveStep;

			if (curveStep == null)
			{
				return;
			}

			// A null flag leaves UseSavedCurve unchanged, while SavedCurve below is always
			// overwritten, even with null.
			if (curveStep.UseSavedCurve != null)
			{
				UseSavedCurve = (bool) curveStep.UseSavedCurve;
			}
			SavedCurve = curveStep.SavedCurve;
		}

		public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
		{
			// Errors, the item's results and TargetRows are reset so nothing from an earlier run
			// survives a failed or repeated calculation.
			Errors.Clear();
			targetItem.ResultData.Clear();
			TargetRows.Clear();

			// If the user wants to simply use a saved curve, just do the calculation with it
			if (UseSavedCurve)
			{
				if (ValidateSavedCurve() == false)
				{
					return false;
				}

				var allTargetRows = new List<ResultRow>();
				var allTargetGroups = new List<SampleGroup>();

				// Measured rows that join the fit: enabled, not saturated, with a numeric value,
				// from unknown or standard samples.
				var curveRows = rows
					.Where(r => !r.Disabled && !r.Saturated && !double.IsNaN(r.Value.Value)
								&& (r.Sample.SampleType == SampleType.Unknown || r.Sample.SampleType == SampleType.Standard)).ToList();

				// Only used to collect sample groups; synthetic samples count here and NaN
				// readings are not excluded.
				var anyTargetRows = rows.Where(r => !r.Disabled && !r.Saturated
													&& (r.Sample.SampleType == SampleType.Unknown || r.Sample.SampleType == SampleType.Standard || r.Sample.SampleType == SampleType.Synthetic));

				foreach (var row in anyTargetRows.ToList())
				{
					foreach (var group in row.SampleGroups)
					{
						if (!allTargetGroups.Contains(group))
						{
							allTargetGroups.Add(group);
						}
					}
				}

				var curvePointGroups = SavedCurve.CurvePoints.GroupBy(c => c.XValue);

				foreach (var concentration in curvePointGroups)
				{
					// All points of one concentration must share a name, or else this is not a valid curve
					if (!concentration.All(c => c.Name == concentration.First().Name))
					{
						// A concentration whose points carry different names stops the whole
						// calculation with a single error.
						Errors.Add(new ValidationError
						{
							Category = ValidationErrorCategory.Calculation,
							Severity = Severity.Error,
							Message = Resources.Calculations.CurveFitInvalidInputData,
							StepId = Step.Id
						});
						return false;
					}

					var first = true;
					Sample firstSample = null;

					foreach (var point in concentration)
					{
						// The first point of a concentration creates a new synthetic sample and
						// later points reuse it, so three points at 10 become three rows of one
						// sample.
						var newRow = first ? CreateResultRowFromCurvePoint(allTargetGroups, point) : CreateResultRowFromCurvePoint(allTargetGroups, point, firstSample);
						if (first)
						{
							firstSample = newRow.Sample;
						}

						allTargetRows.Add(newRow);
						first = false;
					}
				}

				// Now add all of the targeted rows
				allTargetRows.AddRange(curveRows);
				// The base receives the synthetic curve rows first, followed by the measured rows.
				return base.Calculate(allTargetRows, targetItem);
			}

			// Otherwise just call the base and do the work
			return base.Calculate(rows, targetItem);
		}

		protected override void FillTargetRows(IEnumerable<ResultRow> targets = null)
		{
			foreach (var fitGroup in CurveFits.Keys)
			{
				// Groups whose fit failed or has several roots produce no rows at all, so their
				// targets stay out of TargetRows and the results.
				if (CurveFits[ fitGroup ].IsFitOK == false)
				{
					continue;
				}

				if (CurveFits[ fitGroup ].HasMultipleRoots)
				{
					continue;
				}

				foreach (var sampleRows in targets
					.Where(row => row.SampleGroups.Exists(g => g.Id == fitGroup))
					.GroupBy(r => r.Sample))
				{
					foreach (var row in sampleRows)
					{
						var isExcluded = row.Disabled || row.Saturated;

						var resultRow = ResultRow.Construct<ResultRow, CurveFitResultRow>(row);
						resultRow.ParentValue = row.Value.Value;
						resultRow.FitGroup = fitGroup;

						// We could possibly be in multiple fit groups,
						// however, in that case choose the least complicated one for parent row
						resultRow.SampleGroups = new List<SampleGroup> { resultRow.Sample.Groups.FirstOrDefault(g => g.Id == fitGroup)};

						resultRow.RowType = CurveFitRowType.Fitted;
						resultRow.FittedSignal = double.NaN;
						// Disabled or saturated rows still get a row, but with a NaN concentration
						// instead of an inverted fit.
						resultRow.FittedConcentration = isExcluded
							? double.NaN
							: CurveFits[ fitGroup ].GetXGivenY(resultRow.ParentValue, false);

						// The position is compared after the axis transform: on a log X axis 1000
						// becomes 3 and is flagged if MaxX is 2; a NaN position is never flagged.
						if (Extrapolate && double.IsInfinity(resultRow.FittedConcentration) == false)
						{
							var fittedX = XAxisTransformation == ScaleType.Logarithmic ? Math.Log10(resultRow.FittedConcentration) : resultRow.FittedConcentration;
							if (fittedX < CurveFits[ fitGroup ].MinX
								|| fittedX > CurveFits[ fitGroup ].MaxX)
							{
								resultRow.IsExtrapolated = true;
							}
						}

						// Infinite, NaN and negative concentrations all yield a NaN value; zero
						// and positive ones pass through unchanged.
						if (double.IsNegativeInfinity(resultRow.FittedConcentration))
						{
							resultRow.Value = new ÜberValue { Value = double.NaN };
						}
						else if (double.IsPositiveInfinity(resultRow.FittedConcentration))
						{
							resultRow.Value = new ÜberValue { Value = double.NaN };
						}
						else if (double.IsNaN(resultRow.FittedConcentration))
						{
							resultRow.Value = new ÜberValue { Value = double.NaN };
						}
						// Negative concentrations are invalid
						else if (resultRow.FittedConcentration < 0)
						{
							resultRow.Value = new ÜberValue { Value = double.NaN };
						}
						else
						{
							resultRow.Value = new ÜberValue { Value = resultRow.FittedConcentration };
						}

						if (TargetRows.ContainsKey(fitGroup))
						{
							TargetRows[ fitGroup ].Add(resultRow);
						}
						else
						{
							TargetRows.Add(fitGroup, new List<CurveFitResultRow> { resultRow });
						}

						// Don't add display rows when sample is synthetic
						if(resultRow.Sample.SampleType != SampleType.Synthetic)
						{
							Item.ResultData.Add(resultRow);
						}
					}
				}
			}
		}

		// Create a result row from a point of the saved curve
		private ResultRow CreateResultRowFromCurvePoint(List<SampleGroup> allTargetGroups, CurvePoint point, Sample sample = null)
		{
			// The point's X becomes the row's concentration and its Y the raw signal in Value,
			// like a measured reading.
			var conc = point.XValue;
			var value = point.YValue;

			var excitationWavelength = ExcitationWavelength;
			var emissionWavelength = EmissionWavelength;

			// A new sample has dilution 1 and joins every collected target group.
			var newSample = sample ?? new Sample
			{
				Id = Guid.NewGuid(),
				Concentration = point.XValue,
				SampleType = SampleType.Synthetic,
				Name = point.Name,
				Dilution = 1,
				Groups = allTargetGroups,
				IsSpecificBlank = false,
				Unit = point.XUnit
			};

			var replicate = new ReaderReplicate
			{
				Id = Guid.NewGuid(),
				Sample = newSample,
				Contents = null
			};

			var newRow = new ResultRow
			{
				Concentration = conc,
				ExcitationWavelength = excitationWavelength,
				EmissionWavelength = emissionWavelength,
				Disabled = false,
				DilutionFactor = 1,
				IsSpecificBlank = false,
				ParentValue = Double.NaN,
				Plate = null,
				Replicate = replicate,
				ResultId = null,
				Sample = newSample,
				SampleGroups = allTargetGroups,
				Saturated = false,
				SpecificBlank = null,
				Value = new ÜberValue {Value = value, ResultValueType = ResultValueTypes.Raw, Unit = point.XUnit },
				Well = null,
				WellPointX = 0,
				WellPointY = 0
			};

			return newRow;
		}

		// If we are using a saved curve, check to make the curve is valid
		private bool ValidateSavedCurve()
		{
			if (SavedCurve == null)
			{
				Errors.Add(new ValidationError
				{
					Category = ValidationErrorCategory.Calculation,
					Severity = Severity.Error,
					Message = Resources.Calculations.CurveFitSavedCurveMissing,
					StepId = Step.Id
				});

				return false;
			}

			return true;
		}
	}
}
