/*
 * Sample, sample group and replicate records, with the sample-type enum. A sample can find its
 * top-left well across a plate layout, and a replicate points back to its sample.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Domain
{
    public class SampleGroup : DomainObject
    {
        public string Name { get; set; }
    }

    public class Sample : DomainObject
    {
        public string Name { get; set; }
        public SampleType SampleType { get; set; }
        public List<SampleGroup> Groups { get; set; } = new List<SampleGroup>();
        public Sample SpecificBlank { get; set; }
        public bool IsSpecificBlank { get; set; }
        public double? Concentration { get; set; }
        public double? Dilution { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// The well of this sample in the top row and leftmost column of the first plate that holds it, or null
        /// </summary>
        public Well GetTopLeftWell(PlateLayout layout, out Plate plate)
        {
            // Plates are searched in layout order and the search stops at the first plate holding
            // the sample, so a sample spread over several plates reports only that first plate.
            foreach (var p in layout.Plates)
            {
                // Ordering by Y before X picks the top row first and then the leftmost well in it;
                // a well counts only when its first sample is this one, compared with ==.
                var well = p.Wells.Where(w => w.GetFirstSample() == this).OrderBy(w => w.WellLocationY).ThenBy(w => w.WellLocationX).FirstOrDefault();
                if (well != null)
                {
                    plate = p;
                    return well;
                }
            }

            plate = null;
            return null;
        }
    }

    public class Replicate : DomainObject
    {
        public string Name { get; set; }
        public Sample Sample { get; set; }
    }

    public enum SampleType
    {
        Unknown,
        /// <summary>
        /// UNKNOWN shares value 0 with Unknown, so Blank is still 1.
        /// </summary>
        UNKNOWN = Unknown,
        Blank,
        Standard,
        Control,
        SampleBlank,
        Synthetic,
        NoSample
    }
}
