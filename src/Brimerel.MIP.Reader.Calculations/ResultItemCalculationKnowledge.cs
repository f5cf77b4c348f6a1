/*
 * Extension methods on ResultItem used by the custom formula code. They copy an item's settings
 * without its rows or values, sort its rows, and reject multipoint items. CloneWithoutData and
 * GetSortedData throw NotSupportedException for multipoint items, and so does CloneWithoutValues
 * because it calls CloneWithoutData. CloneWithoutResults skips that check.
 */
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Reader.Calculations
{
	public static class ResultItemCalculationKnowledge
	{
        //returns a item with identical settings but has no data rows
        public static ResultItem CloneWithoutData(this ResultItem item)
        {
            item.ValidateResultItem(); 
            // Assigns item.WavelengthInfo as it is, whereas CloneWithoutResults stores a clone of
            // it.
            var newItem = new ResultItem()
            {
                TechnologyType = item.TechnologyType,
                WavelengthInfo = item.WavelengthInfo,
                IsMultipoint = item.IsMultipoint,
                IsKinetic = item.IsKinetic,
                IsPolarization = item.IsPolarization
            };
            // The copy starts with its data type reset to NotInitialized.
            newItem.SetResultDataType(ResultDataType.NotInitialized, false);
            return newItem;
        }

        //returns a item with identical settings and an empty ResultData; unlike CloneWithoutData it keeps the data type and allows multipoint items
        public static ResultItem CloneWithoutResults(this ResultItem item)
        {
            return new ResultItem()
            {
                TechnologyType = item.TechnologyType,
                WavelengthInfo = (WavelengthInfo)item.WavelengthInfo?.Clone(),
                IsMultipoint = item.IsMultipoint,
                IsKinetic = item.IsKinetic,
                IsPolarization = item.IsPolarization,
                ResultDataType = item.ResultDataType
            };
        }

        //returns a item with ResultRows without a measured value
        public static ResultItem CloneWithoutValues(this ResultItem item)
        {
            var newItem = item.CloneWithoutData();
            // Requires item.ResultData to be non-null; each copied row gets its emission and
            // excitation wavelengths set after CloneBase.
            newItem.ResultData = item.ResultData.Select(x =>
            {
                var rr = x.CloneBase(true);
                rr.EmissionWavelength = x.EmissionWavelength;
                rr.ExcitationWavelength = x.ExcitationWavelength;
                return rr;
            }).ToList();
            return newItem;
        }          

        public static List<ResultRow> GetSortedData(this ResultItem item)
        {
            item.ValidateResultItem();
            // Validation runs first, so a multipoint item throws before any sorting.
            return item.ResultData.SortRows();
        }

        public static void ValidateResultItem(this ResultItem item)
		{
			if (item.IsMultipoint)
			{
				throw new NotSupportedException("Custom formula does not support multipoint data");
			}
		}
        public static bool IsEndPointItem(this ResultItem item)
        {
            // An item counts as endpoint only when it is not kinetic, not multipoint and not
            // spectral.
            return !item.IsKinetic && !item.IsMultipoint && !item.IsSpectral;
        }
    }
}
