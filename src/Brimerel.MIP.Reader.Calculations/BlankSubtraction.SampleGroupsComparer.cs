namespace Brimerel.MIP.Reader.Calculations
{
    using System.Collections.Generic;
    using System.Linq;

    using Brimerel.MIP.Platform.Domain;

    public partial class BlankSubtraction
    {
        /// <summary>
        /// Compares lists of sample groups by the Ids they hold, in any order
        /// </summary>
        private class SampleGroupsComparer : IEqualityComparer<List<SampleGroup>>
        {
            public bool Equals(List<SampleGroup> x, List<SampleGroup> y)
            {
                return x.Select(g => g.Id).ToHashSet().SetEquals(y.Select(g => g.Id));
            }

            public int GetHashCode(List<SampleGroup> groups)
            {
                // XOR over distinct Ids ignores order and duplicates, so any two lists that Equals
                // treats as equal always get the same hash.
                return groups.Select(g => g.Id).Distinct().Aggregate(0, (hash, id) => hash ^ id.GetHashCode());
            }
        }
    }
}
