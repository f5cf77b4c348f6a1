/*
 * Turns a result item's rows into chart points and picks a graph type from the kind of
 * measurement. Multipoint data, and data that is both kinetic and spectral, yield an empty point
 * set plus a warning through the out parameter. Spectral and kinetic rows are plotted per well
 * against wavelength or time, while end-point rows are plotted per well with one series per
 * wavelength. CreateData sorts whatever points were produced by X value, then series name.
 */
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using static Brimerel.MIP.Platform.Common.CommonHelpers;

namespace Brimerel.MIP.Reader.Calculations.StepCalculations.Graph
{
    /// <summary>
    /// GraphDataCreator
    /// </summary>
    public class GraphDataCreator
    {
        /// <summary>
        /// Only used to find a sample's top-left well when a row carries no well of its own.
        /// </summary>
        private PlateLayout _layout;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="layout">Plate layout</param>
        public GraphDataCreator(PlateLayout layout)
        {
            _layout = layout;
        }

        /// <summary>
        /// Create the data needed to draw a graph
        /// </summary>
        /// <param name="item">The result item to use</param>
        /// <param name="error">Error if data cannot be produced</param>
        /// <returns>The data for a graph</returns>
        public IGraphCalculationData CreateData(ResultItem item, out ValidationError error)
        {
            IGraphCalculationData result = DoCreateData(item, out error);
            // Data from the handlers is a lazy Select, so points are built only when the sorted
            // sequence is enumerated. The empty results still carry the constructor's empty list,
            // so sorting them yields nothing.
            result.Data = result.Data.OrderBy(x => x.XValue).ThenBy(x => x.SeriesName);
            return result;
        }

        private IGraphCalculationData DoCreateData(ResultItem item, out ValidationError error)
        {
            error = null;
            // Check order matters: an item flagged both multipoint and spectral is treated as
            // multipoint, and an item both spectral and kinetic goes to HandleSpectralData, which
            // reports it as unsupported.
            if (item.IsMultipoint)
            {
                return HandleMultipointData(item, out error);
            }

            if (item.IsSpectral)
            {
                return HandleSpectralData(item, out error);
            }

            if (item.IsKinetic)
            {
                return HandleKineticData(item, out error);
            }

            return HandleEndPointData(item, out error);
        }

        private IGraphCalculationData HandleMultipointData(ResultItem item, out ValidationError error)
        {
            error = new ValidationError()
            {
                Category = ValidationErrorCategory.StepWarning,
                Severity = Severity.Warning,
                Message = Calculations.Resources.Calculations.GraphMultipointDataIsNotSupported
            };
            // GraphType keeps its default value and Data stays the empty list.
            return new GraphCalculationData()
            {
            };
        }

        private IGraphCalculationData HandleSpectralData(ResultItem item, out ValidationError error)
        {
            error = null;

            if (item.IsKinetic)
            {
                error = CreateKineticSpectralError();
                return new GraphCalculationData()
                {
                };
            }

            // The X axis is the excitation wavelength for an excitation spectrum, otherwise the
            // emission wavelength; spectral graphs reuse the Kinetic graph type.
            bool excitationSpectrum = item.WavelengthInfo.IsExcitationSpectrum;
            return new GraphCalculationData()
            {
                GraphType = GraphCalculationType.Kinetic,
                Data = item.ResultData.Select(x => CreateSpectralData(x, excitationSpectrum))
            };
        }

        private IGraphCalculationData HandleKineticData(ResultItem item, out ValidationError error)
        {
            error = null;
            if (item.IsSpectral)
            {
                error = CreateKineticSpectralError();
                return new GraphCalculationData()
                {
                };
            }

            return new GraphCalculationData()
            {
                GraphType = GraphCalculationType.Kinetic,
                Data = item.ResultData.Select(x => CreateKineticData(x))
            };
        }

        private IGraphCalculationData HandleEndPointData(ResultItem item, out ValidationError error)
        {
            error = null;
            return new GraphCalculationData()
            {
                GraphType = GraphCalculationType.EndPoint,
                Data = item.ResultData.Select(x => CreateEndPointData(x))
            };
        }

        private IGraphChartData CreateSpectralData(ResultRow row, bool isExcitationSpectrum)
        {
            // Each well forms its own series; a missing value is plotted as 0.0.
            return new GraphChartData(GetWellDescription(row), isExcitationSpectrum ? row.ExcitationWavelength : row.EmissionWavelength, row.Value != null ? row.Value.Value : 0.0);
        }

        private IGraphChartData CreateKineticData(ResultRow row)
        {
            // MeasurementTime is divided by 100.0, so 1500 becomes an X value of 15.0.
            return new GraphChartData(GetWellDescription(row), row.MeasurementTime / 100.0, row.Value != null ? row.Value.Value : 0.0);
        }

        private IGraphChartData CreateEndPointData(ResultRow row)
        {
            // The series is the wavelength label, for example 485 and 520 give "485nm/520nm" and
            // 485 with 0 gives "485nm"; if both are 0 the series name is empty.
            string seriesName = string.Empty;
            if(row.ExcitationWavelength != 0 && row.EmissionWavelength != 0) 
            {
                seriesName = string.Format("{0}nm/{1}nm", row.ExcitationWavelength, row.EmissionWavelength);
            }
            else if (row.ExcitationWavelength != 0) 
            {
                seriesName = string.Format("{0}nm", row.ExcitationWavelength);
            } 
            else if (row.EmissionWavelength != 0) 
            {
                seriesName = string.Format("{0}nm", row.EmissionWavelength);
            }

            // The X value is the well description, so end-point bars are grouped by well.
            return new GraphChartData(seriesName, GetWellDescription(row), row.Value != null ? row.Value.Value : 0.0);
        }

        private string GetWellDescription(ResultRow row)
        {
            // Gives "Sample A1"-style text; a row without a sample starts with a space, and one
            // without a well ends with one.
            return string.Format("{0} {1}", row.Sample != null ? row.Sample.Name : string.Empty, GetWellCoordinates(row));
        }

        private string GetWellCoordinates(ResultRow row)
        {
            var well = GetWell(row);

            if(well == null) 
            {
                return string.Empty;
            }

            // If the row's plate or template is missing, int.MaxValue is passed as the row count.
            return GetWellAddress(well.WellLocationY, 
                                    row.Plate != null && row.Plate.PlateTemplate != null ? row.Plate.PlateTemplate.WellCountY : int.MaxValue, 
                                    well.WellLocationX);
        }

        private Well GetWell(ResultRow row)
        {
            // The plate found by the lookup is not used; a row's own well wins over its sample's
            // top-left well, and null is returned when neither exists.
            Plate plate = null;
            Well well = null;
            if(row.Well != null)
            {
                well = row.Well;
            }
            else if(row.Sample != null)
            {
                well = row.Sample.GetTopLeftWell(_layout, out plate);
            }

            return well;
        }

        private ValidationError CreateKineticSpectralError()
        {
            // Unlike the validator's errors, this one sets no StepId or Property.
            return new ValidationError()
            {
                Category = ValidationErrorCategory.StepWarning,
                Severity = Severity.Warning,
                Message = Calculations.Resources.Calculations.GraphKineticSpectralDataNotSupported
            };
        }
    }
}
