using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain.DataSource
{
    public static class SampleGroupExtensions
    {
        /// <summary>
        /// True when the two lists share a group
        /// </summary>
        public static bool HaveAnyMatching(this List<SampleGroup> groups, List<SampleGroup> others)
        {
            return groups.Any(g => others.Any(o => o.Id == g.Id));
        }
    }
}
