/*
 * Narrows result rows to those whose well is in a given list and whose wavelengths match optional
 * excitation and emission filters. A null filter value matches every row.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Graph
{
    public class GraphResultFilter
    {
        private PlateLayout _layout;

        public GraphResultFilter(PlateLayout layout)
        {
            _layout = layout;
        }

        public List<ResultRow> Filter(List<ResultRow> rows, List<Well> wells, int? excitationWavelength, int? emissionWavelength)
        {
            return rows.Where(x => Pass(x, wells, excitationWavelength, emissionWavelength)).ToList();
        }

        private bool Pass(ResultRow row, List<Well> wells, int? excitationWavelength, int? emissionWavelength)
        {
            // A row without its own well is placed at its sample's top-left well in the layout. A
            // row with neither gets null, which passes only if the wells list contains null.
            Well well = GetWell(row);

            if (wells.Contains(well))
            {
                if (!excitationWavelength.HasValue || row.ExcitationWavelength == excitationWavelength.Value)
                {
                    return !emissionWavelength.HasValue || row.EmissionWavelength == emissionWavelength.Value;
                }
            }

            return false;
        }

        private Well GetWell(ResultRow row)
        {
            Plate plate = null;
            Well well = null;

            if (row.Well != null)
            {
                well = row.Well;
            }
            else if (row.Sample != null)
            {
                well = row.Sample.GetTopLeftWell(_layout, out plate);
            }

            return well;
        }
    }
}
