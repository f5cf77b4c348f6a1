/*
 * Narrows a WavelengthInfo to the excitation/emission pairs that match the requested wavelengths;
 * an unset wavelength matches any pair.
 */
using System.Linq;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Reader.DomainKnowledge
{
    public static class WavelengthInfoKnowledge
    {
        /// <summary>
        /// The wavelengths left when only the chosen excitation and/or emission wavelength is kept
        /// </summary>
        public static WavelengthInfo FilterWavelengths(this WavelengthInfo info, int? excitationWavelength, int? emissionWavelength)
        {
            var pairs = info.ToWavelengthPairList()
                .Where(p => (!excitationWavelength.HasValue || p.Ex == excitationWavelength) && (!emissionWavelength.HasValue || p.Em == emissionWavelength))
                .ToList();
            // When no pair matches, the result is built from the requested values, with 0 for an
            // unset one; e.g. excitation 485 with emission unset gives (485, 0).
            return pairs.Count == 0 ? new WavelengthInfo(excitationWavelength ?? 0, emissionWavelength ?? 0) : new WavelengthInfo(pairs);
        }
    }
}
