using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The plates of a protocol with the samples placed in their wells
    /// </summary>
    public class PlateLayout
    {
        public List<SampleGroup> SampleGroups { get; set; } = new List<SampleGroup>();
        public List<Plate> Plates { get; set; } = new List<Plate>();
        public PlateTemplate DefaultPlateTemplate { get; set; }

        public IEnumerable<Well> GetAllWells()
        {
            return Plates.SelectMany(p => p.Wells);
        }

        /// <summary>
        /// The samples placed in the wells, specific blanks included or not
        /// </summary>
        public IEnumerable<Sample> GetAllSamples(bool includeSpecificBlanks)
        {
            return GetAllWells().Select(w => w.GetFirstSample()).Where(s => s != null && (includeSpecificBlanks || !s.IsSpecificBlank)).Distinct();
        }

        public bool IsCuvetteLayout()
        {
            return DefaultPlateTemplate != null && DefaultPlateTemplate.Type == PlateTemplateType.Cuvette;
        }

        public IDictionary<Guid, Plate> PlatesByWellId()
        {
            return Plates.SelectMany(p => p.Wells.Select(w => new { w.Id, p })).ToDictionary(x => x.Id, x => x.p);
        }
    }

    public class Plate
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int PlateNumber { get; set; }
        public string Name { get; set; }
        public PlateTemplate PlateTemplate { get; set; }
        public List<Well> Wells { get; set; } = new List<Well>();

        public override string ToString()
        {
            return Name;
        }
    }

    public class PlateTemplate
    {
        public PlateTemplateType Type { get; set; }
        public int WellCountX { get; set; }
        public int WellCountY { get; set; }
    }

    public enum PlateTemplateType
    {
        Microplate,
        Filter,
        Cuvette,
        MicroDroplet,
        WBS
    }

    /// <summary>
    /// A well; X is the 0-based column, Y the 0-based row. An empty well has no replicate
    /// </summary>
    public class Well : DomainObject
    {
        public int WellLocationX { get; set; }
        public int WellLocationY { get; set; }
        public Replicate Replicate { get; set; }

        public Sample GetFirstSample()
        {
            return Replicate?.Sample;
        }
    }
}
