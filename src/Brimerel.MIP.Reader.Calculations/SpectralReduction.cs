/*
 * Reduces spectral result rows from a parent item into new rows on this step's item. The
 * reductions are peak search, maximum, normalization, ratios and wavelength selection.
 * RetrieveStepParameters copies wavelength range, threshold, window and reference replicate from
 * the step, and must run before Calculate. Calculate validates the parent data and the
 * wavelengths, then dispatches on CalculationType to one Perform method. Each Perform method
 * filters the parent rows to the configured sample groups and wavelength window and writes clones
 * with new values into Item.ResultData. Several of them also set Item.WavelengthInfo to describe
 * the reduced output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using res = Brimerel.MIP.Reader.Calculations.Resources.Calculations;
using System.ComponentModel;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures.Worklist;


namespace Brimerel.MIP.Reader.Calculations
{
	public class SpectralReduction : ReductionBase
	{
		/// <summary>
		/// Upper limit on peaks kept per group in PerformPeakSearch; peaks beyond it are dropped
		/// starting from the smallest values.
		/// </summary>
		private readonly int _numberOfPeaksToReport = 1000000;


		/// <summary>
		/// Lower bound of the scanned-axis window in the range methods; in the
		/// ratio-within-spectrum case it is the numerator wavelength, and in single-wavelength
		/// selection it is the only wavelength used.
		/// </summary>
		public int StartWavelength { get; set; }
		/// <summary>
		/// Upper bound of the window, or the denominator wavelength for a ratio within a spectrum;
		/// ignored by single-wavelength selection.
		/// </summary>
		public int EndWavelength { get; set; }
		/// <summary>
		/// Chooses whether ExcitationWavelength or EmissionWavelength of each row is compared
		/// against the window; derived from the parent item, not from the step.
		/// </summary>
		public WavelengthType WavelengthType { get; set; }
		/// <summary>
		/// Minimum value a row needs to count as a peak or as a maximum candidate.
		/// </summary>
		public double Threshold {get; set;}
		/// <summary>
		/// Number of neighbours on each side that a peak must not be exceeded by; it also keeps
		/// that many rows at each edge from being tested.
		/// </summary>
		public int Window { get; set; }

		/// <summary>
		/// Replicate whose rows serve as the denominator spectrum in PerformRatioBetweenSpectra.
		/// </summary>
		public Replicate Reference { get; set; }
		/// <summary>
		/// Copies each optional step value only when it is set, so absent values leave the property
		/// unchanged. If Step is not a SpectralReductionStep, the method returns before any of
		/// these properties change.
		/// </summary>
		public override void RetrieveStepParameters(ResultTree tree)
		{
			base.RetrieveStepParameters(tree);

			var parameters = Step as SpectralReductionStep;
			if (parameters == null)
				return;

			if(parameters.StartWavelength.HasValue)
				StartWavelength = parameters.StartWavelength.Value;

			if (parameters.EndWavelength.HasValue)
				EndWavelength = parameters.EndWavelength.Value;

			// The scanned axis follows the parent data: excitation spectra compare
			// ExcitationWavelength, and everything else compares EmissionWavelength.
			if (ParentItem.WavelengthInfo.IsExcitationSpectrum)
				WavelengthType = WavelengthType.Excitation;

			else
				WavelengthType = WavelengthType.Emission;

			if (parameters.Threshold.HasValue)
				Threshold = parameters.Threshold.Value;

			if (parameters.Window.HasValue)
				Window = parameters.Window.Value;
			
			// Unlike the optional values above, Reference is always overwritten, including with
			// null.
			this.Reference = parameters.Reference;
			
		}

		public override bool Calculate(List<ResultRow> rows, ResultItem targetItem)
		{
			// Errors and the output rows are cleared first, so a repeated Calculate does not
			// accumulate results from an earlier run.
			Errors.Clear();
			Item.ResultData.Clear();

			// Each validation failure records one error tagged with this step's Id and returns
			// false before any result type or data is set.
			if(!ParentItem.IsSpectral)
			{
				Errors.Add(new ValidationError
				{
					Category = ValidationErrorCategory.Calculation,
					Severity = Severity.Error,
					Message = (res.SpectralReductionDataNotSpectral),
					Property = string.Empty, 
					StepId = Step.Id
				});

				return false;
			}

			if (ParentItem.IsKinetic && ParentItem.IsSpectral)
			{
				Errors.Add(new ValidationError
				{
					Category = ValidationErrorCategory.Calculation,
					Severity = Severity.Error,
					Message = res.KineticSpectralDataNotSupported,
					Property = string.Empty, 
					StepId = Step.Id
				});

				return false;
			}

            if (ParentItem.IsKinetic)
            {
                Errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Calculation,
                    Severity = Severity.Error,
                    Message = res.KineticDataNotSupported,
                    Property = string.Empty,
                    StepId = Step.Id
                });

                return false;
            }

            if (SampleGroups.Count == 0)
			{
				Errors.Add(new ValidationError
				{
					Category = ValidationErrorCategory.Calculation,
					Severity = Severity.Error,
					Message = res.NoTargetGroupDefined,
					Property = string.Empty, 
					StepId = Step.Id
				});

				return false;
			}

			// Wavelength validation comes after the data checks; on failure it has already added
			// its own error.
			if(!ValidateWavelengths())
			{
				return false;
			}

			var success = false;

			// Each case marks the result data types on Item before computing; peak search marks
			// two types, and an unhandled type throws rather than returning false.
			switch (CalculationType)
			{
				case CalculationType.PeakSearch:
					Item.SetResultDataType(ResultDataType.Spectral_MaxIntensity);
					Item.SetResultDataType(ResultDataType.Spectral_Calculated);

					success = PerformPeakSearch();
					break;

				case CalculationType.Maximum:
					Item.SetResultDataType(ResultDataType.Spectral_MaxIntensity);
					success = PerformMaximum();
					break;

				case CalculationType.RatioWithinSpectrum:
					Item.SetResultDataType(ResultDataType.Spectral_Ratio);
					success = PerformRatioWithinSpectrum();
					break;

				case CalculationType.RatioBetweenSpectra:
					Item.SetResultDataType(ResultDataType.Spectral_Ratio);
					success = PerformRatioBetweenSpectra();
					break;

				case CalculationType.SelectWavelengthRange:
					Item.SetResultDataType(ResultDataType.Spectral_MaxIntensity);
					success = PerformSelectWavelengthRange();
					break;

				case CalculationType.SelectSingleWavelength:
					Item.SetResultDataType(ResultDataType.Spectral_MaxIntensity);
					success = PerformSelectSingleWavelength();
					break;

                case CalculationType.Normalization:
                    Item.SetResultDataType(ResultDataType.Spectral_Ratio);
                    success = PerformNormalization();
                    break;

                default:
					throw new ApplicationException(String.Format(res.CalculationTypeNotSupported, CalculationType.ToString()));
			}
			return success;
		}

		/// <summary>
		/// Groups the parent rows by sample when the parent holds well data, and by well otherwise.
		/// Within each group it keeps rows in the configured sample groups and wavelength window
		/// that are not saturated, not disabled and not NaN. It sorts them along the scanned axis,
		/// finds local peaks and appends up to _numberOfPeaksToReport of them per group.
		/// </summary>
		private bool PerformPeakSearch()
		{
            // If we already have a wavelength-pair created in a previous step, we don't need to set this one,
            // because this calculation does not change wavelengths
            if (ParentItem.WavelengthInfo.HasWavelengthPairs)
                Item.WavelengthInfo = new WavelengthInfo(true);
            else
                Item.WavelengthInfo = new WavelengthInfo(true, WavelengthType);

			IEnumerable<IGrouping<Guid, ResultRow>> groups;

			if (ParentItem.ResultDataType.HasFlag(ResultDataType.Well))
				groups = ParentItem.ResultData.GroupBy(r => r.Sample.Id);
			else
				groups = ParentItem.ResultData.GroupBy(r => r.Well.Id);

			foreach (var wellGroup in groups)
			{
				//Get all the rows that belong to this group
				var list = new List<ResultRow>();
				foreach (var group in SampleGroups)
				{
					list.AddRange(wellGroup.Where(r => r.SampleGroups.Contains(group)));
				}

				if (WavelengthType == WavelengthType.Excitation)
				{
					list = list.Where(r => !r.Saturated && !r.Disabled && !double.IsNaN(r.Value.Value) &&
											   r.ExcitationWavelength >= StartWavelength &&
											   r.ExcitationWavelength <= EndWavelength).ToList();
				}

				else
				{
					list = list.Where(r => !r.Saturated && !r.Disabled && !double.IsNaN(r.Value.Value) &&
											   r.EmissionWavelength >= StartWavelength
											   && r.EmissionWavelength <= EndWavelength).ToList();
				}

				// Distinct removes rows picked up more than once when a row belongs to several of
				// the selected sample groups.
				list = list.Distinct().ToList();

				if (list.Count == 0)
					continue;

				// Sorting by wavelength matters because PeakSearch compares a row with its index
				// neighbours, which must be its spectral neighbours.
				var sortedList = new List<ResultRow>();
				if (WavelengthType == WavelengthType.Excitation)
				{
					sortedList = list.OrderBy(r => r.ExcitationWavelength).ToList();
				}

				else
				{
					sortedList = list.OrderBy(r => r.EmissionWavelength).ToList();
				}

				var peakList = PeakSearch(sortedList);

				if (peakList.Count == 0)
					continue;

				// Peaks are sorted by ascending value, so the tail holds the largest ones; with 5
				// peaks and a limit of 3, firstIndex is 2 and GetRange(2, 3) keeps the three
				// largest.
				peakList = peakList.OrderBy(r => r.Value.Value).ToList();

				if (peakList.Count <= _numberOfPeaksToReport)
				{
					Item.ResultData.AddRange(peakList);
				}

				else
				{
					var firstIndex = peakList.Count - _numberOfPeaksToReport;
					Item.ResultData.AddRange(peakList.GetRange(firstIndex, _numberOfPeaksToReport));
				}

				peakList.Clear();
			}

			return true;
		}

		//Returns the search results
		private List<ResultRow> PeakSearch(List<ResultRow> rows)
		{
			var resultRows = new List<ResultRow>();

			// Fewer than three rows cannot hold a point with a neighbour on each side, so the
			// result is empty.
			if (rows.Count() < 3)
				return resultRows;

			for (int i = Window; i < rows.Count() - Window; i++)
			{
				var currentRow = rows[i];
				// The value is captured before the next step may overwrite the row's value, so the
				// peak test below uses the original reading.
				var value = currentRow.Value.Value;

				if (currentRow.Saturated || currentRow.Disabled)
					currentRow.Value.Value = double.NaN;

				if (value < Threshold || value == 0)
					continue;

				bool isPeak = true;
				for (int j = Window; j > 0; j--)
				{
					var previousRow = rows[i - j];
					var nextRow = rows[i + j];

					if (previousRow.Value.Value > value)
					{
						isPeak = false;
						break;
					}

					if (nextRow.Value.Value > value)
					{
						isPeak = false;
						break;
					}

					if (previousRow.Value.Value.Compare(value))
					{
						isPeak = false;
						break;
					}
				}

				if (isPeak)
				{
					// The peak is returned as a clone with a fresh numeric value, so output rows
					// do not share their value object with the parent rows.
					var row = currentRow.Clone(false);
					row.Value = new ÜberValue { Value = currentRow.Value.Value, ResultValueType = ResultValueTypes.Numeric };

					resultRows.Add(row);
				}
			}

			return resultRows;
		}

		/// <summary>
		/// Per sample or well group, keeps rows in the selected sample groups and wavelength window
		/// that are usable and at least Threshold. It then emits one clone of the largest row; a
		/// group with no remaining row emits nothing.
		/// </summary>
		private bool PerformMaximum()
		{
            // If we already have a wavelength-pair created in a previous step, we don't need to set this one,
            // because this calculation does not change wavelengths
            if (ParentItem.WavelengthInfo.HasWavelengthPairs)
                Item.WavelengthInfo = new WavelengthInfo(true);
            else
                Item.WavelengthInfo = new WavelengthInfo(true, WavelengthType);


			IEnumerable<IGrouping<Guid, ResultRow>> groups;

			if (ParentItem.ResultDataType.HasFlag(ResultDataType.Well))
				groups = ParentItem.ResultData.GroupBy(r => r.Sample.Id);
			else
				groups = ParentItem.ResultData.GroupBy(r => r.Well.Id);

			foreach (var wellGroup in groups)
			{
				//Get all the rows that belong to this group
				var list = new List<ResultRow>();
				foreach (var group in SampleGroups)
				{
					list.AddRange(wellGroup.Where(r => r.SampleGroups.Contains(group)));
				}

				list = list.Distinct().ToList();

				if (list.Count == 0)
					continue;

				if (WavelengthType == WavelengthType.Excitation)
				{
					list = list.Where(r => r.ExcitationWavelength >= StartWavelength && r.ExcitationWavelength <= EndWavelength).ToList();
				}

				else
				{
					list = list.Where(r => r.EmissionWavelength >= StartWavelength && r.EmissionWavelength <= EndWavelength).ToList();
				}

				list = list.Where(r => !r.Saturated && !r.Disabled).ToList();
				list = list.Where(r => r.Value.Value >= Threshold).ToList();

				// OrderBy is stable, so among equal maxima LastOrDefault picks the one that came
				// last in the filtered list.
				var max = list.OrderBy(r => r.Value.Value).LastOrDefault();

				if (max == null)
					continue;

				var newRow = max.Clone(false);
				newRow.Value = new ÜberValue
				{
					Value = (max.Disabled || max.Saturated) ? double.NaN : max.Value.Value,
					ResultValueType = ResultValueTypes.Numeric,
				};
				Item.ResultData.Add(newRow);
			}

			return true;
		}

		/// <summary>
		/// Per group, divides every in-window row by the largest usable row of the same group, so
		/// the peak becomes 1. For example, with a max of 200, a row of 50 becomes 0.25. Saturated
		/// or disabled rows still get an output row, but only usable rows can be the divisor.
		/// </summary>
		private bool PerformNormalization()
		{
			IEnumerable<IGrouping<Guid, ResultRow>> groups;

			if (ParentItem.ResultDataType.HasFlag(ResultDataType.Well))
				groups = ParentItem.ResultData.GroupBy(r => r.Sample.Id);
			else
				groups = ParentItem.ResultData.GroupBy(r => r.Well.Id);

			foreach (var wellGroup in groups)
			{
				//Get all the rows that belong to this group
				var list = new List<ResultRow>();
				foreach (var group in SampleGroups)
				{
					list.AddRange(wellGroup.Where(r => r.SampleGroups.Contains(group)));
				}

				list = list.Distinct().ToList();

				if (list.Count == 0)
					continue;

				if (WavelengthType == WavelengthType.Excitation)
				{
					list = list.Where(r => r.ExcitationWavelength >= StartWavelength && r.ExcitationWavelength <= EndWavelength).ToList();
				}

				else
				{
					list = list.Where(r => r.EmissionWavelength >= StartWavelength && r.EmissionWavelength <= EndWavelength).ToList();
				}

				var max = list.Where(r => !r.Saturated && !r.Disabled).OrderBy(r => r.Value.Value).LastOrDefault();

				foreach (var row in list)
				{
					var newRow = row.Clone(false);
					// The raw reading is kept in ParentValue, because Value is replaced by the
					// unitless ratio.
					newRow.ParentValue = row.Value.Value;
					newRow.Value = new ÜberValue { ResultValueType = ResultValueTypes.Ratio, Unit = string.Empty };

					double value;

					var state = row.BasicValueCheck();

					// The ratio is NaN when the group has no usable max, the max is zero, or
					// BasicValueCheck does not report the row as Calculated.
					if (max != null && state.HasFlag(ResultRowState.Calculated) && max.Value.Value != 0)
						value = row.Value.Value / max.Value.Value;
					else
						value = double.NaN;

					newRow.Value.Value = value;

					Item.ResultData.Add(newRow);
				}
			}
			return true;
		}

		/// <summary>
		/// Unlike the grouped methods, this works over all parent rows in the selected sample
		/// groups at once and keeps only rows exactly at StartWavelength on the scanned axis.
		/// </summary>
		private bool PerformSelectSingleWavelength()
		{
			//Get all the rows that belong to this group
			var list = new List<ResultRow>();
			foreach (var group in SampleGroups)
			{
				list.AddRange(ParentItem.ResultData.Where(r => r.SampleGroups.Contains(group)));
			}

			list = list.Distinct().ToList();

			// With no rows in the sample groups it returns success without setting
			// Item.WavelengthInfo.
			if (list.Count == 0)
				return true;

			if (WavelengthType == WavelengthType.Excitation)
				list = list.Where(r => r.ExcitationWavelength == StartWavelength).ToList();
			else
				list = list.Where(r => r.EmissionWavelength == StartWavelength).ToList();

			var excitationWavelength = 0;
			var emissionWavelength = 0;
			// The output wavelength pair comes from the first matching row; with no match it falls
			// back to 0 and 0.
			if (list.Count != 0)
			{
				excitationWavelength = list.First().ExcitationWavelength;
				emissionWavelength = list.First().EmissionWavelength;
			}

			Item.WavelengthInfo = new WavelengthInfo(excitationWavelength, emissionWavelength);

            foreach (var row in list)
			{
				var newRow = row.Clone(false);
                // Saturated or disabled rows are still output, but with NaN as their value.
                newRow.Value = new ÜberValue { Value = (row.Disabled || row.Saturated) ? double.NaN : row.Value.Value, ResultValueType = ResultValueTypes.Numeric };

                Item.ResultData.Add(newRow);
			}

			return true;
		}

		/// <summary>
		/// Keeps all parent rows in the selected sample groups whose scanned-axis wavelength lies
		/// within the inclusive window, and describes the narrowed range in Item.WavelengthInfo.
		/// </summary>
		private bool PerformSelectWavelengthRange()
		{
			//Get all the rows that belong to this group
			var list = new List<ResultRow>();
			foreach (var group in SampleGroups)
			{
				list.AddRange(ParentItem.ResultData.Where(r => r.SampleGroups.Contains(group)));
			}

			list = list.Distinct().ToList();

			if (list.Count == 0)
				return true;


			// Starts from a clone of the parent's wavelength description, so changing the spectrum
			// bounds below does not alter the parent item.
			Item.WavelengthInfo = ParentItem.WavelengthInfo.Clone() as WavelengthInfo;

            if (WavelengthType == WavelengthType.Excitation)
				list = list.Where(r => r.ExcitationWavelength >= StartWavelength
								   && r.ExcitationWavelength <= EndWavelength).ToList();
			else
				list = list.Where(r => r.EmissionWavelength >= StartWavelength
							   && r.EmissionWavelength <= EndWavelength).ToList();

            // A zero-width window collapses the output to a single excitation/emission pair taken
            // from the first kept row, or 0 and 0 when none is kept.
            if (StartWavelength == EndWavelength)
            {
                var excitationWavelength = 0;
                var emissionWavelength = 0;
                if (list.FirstOrDefault() != null)
                {
                    excitationWavelength = list.FirstOrDefault().ExcitationWavelength;
                    emissionWavelength = list.FirstOrDefault().EmissionWavelength;
                }

                Item.WavelengthInfo = new WavelengthInfo(excitationWavelength, emissionWavelength);
            }
            else
            {
                // Update wavelengths.
                if (WavelengthType == WavelengthType.Excitation)
                {
                    Item.WavelengthInfo.ExcitationSpectrum.Start = StartWavelength;
                    Item.WavelengthInfo.ExcitationSpectrum.End = EndWavelength;
                }
                else
                {
                    Item.WavelengthInfo.EmissionSpectrum.Start = StartWavelength;
                    Item.WavelengthInfo.EmissionSpectrum.End = EndWavelength;
                }
            }

			foreach (var row in list)
			{
				var newRow = row.Clone(false);
                newRow.Value = new ÜberValue { Value = (row.Disabled || row.Saturated) ? double.NaN : row.Value.Value, ResultValueType = ResultValueTypes.Numeric };

                Item.ResultData.Add(newRow);
			}

			return true;
		}

		/// <summary>
		/// Divides each in-window row by the row of the Reference replicate at the same excitation
		/// wavelength, emission wavelength and well point.
		/// </summary>
		private bool PerformRatioBetweenSpectra()
		{
			//First gather the reference wavelength spectrum
			var referenceRows = ParentItem.ResultData.Where(r => (r.Replicate == Reference)).ToList();

			//Get all the rows that belong to this group
			var list = new List<ResultRow>();

			foreach (var group in SampleGroups)
				list.AddRange(ParentItem.ResultData.Where(r => r.SampleGroups.Contains(group)));

			list = list.Distinct().ToList();

			if (list.Count == 0)
				return true;


			if (WavelengthType == WavelengthType.Excitation)
				list = list.Where(r => r.ExcitationWavelength >= StartWavelength
				                       && r.ExcitationWavelength <= EndWavelength).ToList();
			else
				list = list.Where(r =>  r.EmissionWavelength >= StartWavelength
					                 && r.EmissionWavelength <= EndWavelength).ToList();
			

			foreach (var row in list)
			{
				// SingleOrDefault throws if the reference replicate has more than one row with the
				// same wavelengths and well point.
				var reference = referenceRows.SingleOrDefault(r => 
					    r.ExcitationWavelength == row.ExcitationWavelength 
					 && r.EmissionWavelength == row.EmissionWavelength
					 && r.WellPointX == row.WellPointX
					 && r.WellPointY == row.WellPointY);


				var newRow = row.Clone(false);
				newRow.ParentValue = row.Value.Value;
                newRow.Value = new ÜberValue { ResultValueType = ResultValueTypes.Ratio, Unit = string.Empty };

                // Saturated and Disabled on the output come from the combined check of the row and
                // its reference, not from the row alone.
                var state = row.BasicValueCheck(reference);
				newRow.Saturated = state.HasFlag(ResultRowState.Saturated);
				newRow.Disabled = state.HasFlag(ResultRowState.Disabled);

                double value;
                // A zero reference value, or a check result without the Calculated flag, yields
                // NaN instead of dividing.
                if (state.HasFlag(ResultRowState.Calculated) && reference.Value.Value != 0)
					value = row.Value.Value / reference.Value.Value;
                else
					value = double.NaN;

                newRow.Value.Value = value;


                Item.ResultData.Add(newRow);
			}

			return true;

		}

		/// <summary>
		/// Per sample or well group, finds the rows exactly at StartWavelength and EndWavelength on
		/// the scanned axis and emits their ratio. For example, 300 at the start and 150 at the end
		/// give 2. Groups missing either row emit nothing.
		/// </summary>
		private bool PerformRatioWithinSpectrum()
		{
			IEnumerable<IGrouping<Guid, ResultRow>> groups;

			if (ParentItem.ResultDataType.HasFlag(ResultDataType.Well))
				groups = ParentItem.ResultData.GroupBy(r => r.Sample.Id);
			else
				groups = ParentItem.ResultData.GroupBy(r => r.Well.Id);

			foreach (var wellGroup in groups)
			{
				//Get all the rows that belong to this group
				var list = new List<ResultRow>();
				foreach (var group in SampleGroups)
				{
					list.AddRange(wellGroup.Where(r => r.SampleGroups.Contains(group)));
				}

				list = list.Distinct().ToList();

				if (list.Count == 0)
					continue;

				ResultRow start, end;
				if (WavelengthType == WavelengthType.Excitation)
				{
					// SingleOrDefault throws if a group holds more than one row at the same
					// wavelength.
					start = list.SingleOrDefault(r => r.ExcitationWavelength == StartWavelength);
					end = list.SingleOrDefault(r => r.ExcitationWavelength == EndWavelength);
				}
				else
				{
					start = list.SingleOrDefault(r => r.EmissionWavelength == StartWavelength);
					end = list.SingleOrDefault(r => r.EmissionWavelength == EndWavelength);
				}

				if (start != null && end != null)
				{
					var newRow = start.Clone(true);

					newRow.Value = new ÜberValue{ ResultValueType = ResultValueTypes.Ratio, Unit = string.Empty};

					var state = start.BasicValueCheck(end);
					newRow.Saturated = state.HasFlag(ResultRowState.Saturated);
					newRow.Disabled = state.HasFlag(ResultRowState.Disabled);

                    double value;
                    if (state.HasFlag(ResultRowState.Calculated) && end.Value.Value != 0)
						value = start.Value.Value / end.Value.Value;
                    else
                        value = double.NaN;

					newRow.Value.Value = value;

					Item.ResultData.Add(newRow);
				}
			}
			// The ratio no longer belongs to one wavelength, so the output gets a default
			// WavelengthInfo after all groups are processed.
			Item.WavelengthInfo = new WavelengthInfo();

			return true;
		}

		/// <summary>
		/// Reads a tuple of start, end, min and max for the current CalculationType from
		/// Item.WavelengthInfo. StartWavelength must lie within [start, end] and EndWavelength
		/// within [min, max], both inclusive. The first violation adds an error naming the property
		/// and returns false.
		/// </summary>
		private bool ValidateWavelengths()
		{
			var range = Item.WavelengthInfo.GetSpectralStartEndMinMaxRanges(CalculationType);
			var start = range.Item1;
			var end = range.Item2;
			var min = range.Item3;
			var max = range.Item4;

			if(StartWavelength < start || StartWavelength > end)
			{
				AddError(string.Format(Calculations.Resources.Calculations.WavelengthOutOfRangeError, start, end), "StartWavelength", Severity.Error);
				return false;
			}

			// Single-wavelength selection uses only StartWavelength, so EndWavelength is not
			// checked for that type.
			if (this.CalculationType != CalculationType.SelectSingleWavelength)
			{
				if (EndWavelength < min || EndWavelength > max)
				{
					AddError(string.Format(Calculations.Resources.Calculations.WavelengthOutOfRangeError, min, max), "EndWavelength", Severity.Error);
					return false;
				}
			}

			return true;
		}
	}
}
