/*
 * Describes the wavelengths of a result in one of three forms: a list of fixed excitation/emission
 * pairs, a spectrum scanned on one axis (optionally with a fixed wavelength on the other axis), or
 * a flag that the wavelength varies per row. The constructors chain so that a single wavelength or
 * pair becomes a one-element pair list, and a wavelength given for one axis is stored with 0 on
 * the other. IsSpectrum, IsMultiWavelength and the accessors that hand out pairs all read the pair
 * list and the two spectrum fields. Clone copies the pairs and spectra, so a clone can be changed
 * on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// The wavelengths of a result item: fixed wavelength pairs, or a spectrum scanned over excitation or emission.
    /// Rows carry an absorbance wavelength as excitation and a luminescence wavelength as emission
    /// </summary>
    public class WavelengthInfo : ICloneable
    {
        /// <summary>
        /// Starts as an empty list, so the spectrum and variesPerRow constructors leave one that
        /// can be read; the spectrum-with-fixed-wavelength constructor needs it to be non-null when
        /// it adds its pair.
        /// </summary>
        private List<WavelengthPair> _pairs = new List<WavelengthPair>();
        /// <summary>
        /// When true, IsMultiWavelength is true whatever the pairs or spectra are.
        /// </summary>
        private bool _variesPerRow;

        public WavelengthInfo()
        {
        }

        public WavelengthInfo(int excitationWavelength, int emissionWavelength)
            : this(new WavelengthPair(excitationWavelength, emissionWavelength))
        {
        }

        public WavelengthInfo(WavelengthPair pair)
            : this(new List<WavelengthPair> { pair })
        {
        }

        /// <summary>
        /// The caller's list is kept by reference and not copied, so later changes the caller makes
        /// to it show up here.
        /// </summary>
        public WavelengthInfo(List<WavelengthPair> pairs)
        {
            _pairs = pairs;
            HasWavelengthPairs = true;
        }

        public WavelengthInfo(int wavelength, WavelengthType type)
            : this(new List<int> { wavelength }, type)
        {
        }

        public WavelengthInfo(List<int> wavelengths, WavelengthType type)
        {
            // Emission wavelengths become (0, w); Excitation and Absorption wavelengths become (w,
            // 0). Example: {450, 620} as Absorption gives the pairs (450, 0) and (620, 0), and two
            // pairs make IsMultiWavelength true.
            _pairs = wavelengths.Select(w => type == WavelengthType.Emission ? new WavelengthPair(0, w) : new WavelengthPair(w, 0)).ToList();
            HasWavelengthPairs = true;
            SetFormat(type);
        }

        public WavelengthInfo(SpectrumInfo spectrum, WavelengthType type)
        {
            // Only one spectrum field is set: Emission fills EmissionSpectrum and any other type
            // fills ExcitationSpectrum. No pairs are added, so HasWavelengthPairs stays false.
            if (type == WavelengthType.Emission)
            {
                EmissionSpectrum = spectrum;
            }
            else
            {
                ExcitationSpectrum = spectrum;
            }

            SetFormat(type);
        }

        /// <summary>
        /// A spectrum scanned over one axis with the other axis fixed
        /// </summary>
        public WavelengthInfo(SpectrumInfo spectrum, int fixedWavelength, WavelengthType fixedType)
            : this(spectrum, fixedType == WavelengthType.Emission ? WavelengthType.Excitation : WavelengthType.Emission)
        {
            // The chained constructor has already put the spectrum on the opposite axis. Example:
            // a fixed emission of 520 gives ExcitationSpectrum plus the pair (0, 520). Because
            // IsSpectrum is then true, neither GetDefaultSingleWavelengthPair nor
            // ToWavelengthPairList returns this pair.
            _pairs.Add(fixedType == WavelengthType.Emission ? new WavelengthPair(0, fixedWavelength) : new WavelengthPair(fixedWavelength, 0));
            HasWavelengthPairs = true;
        }

        /// <summary>
        /// Results whose wavelength varies per row, e.g. the peaks found in spectra
        /// </summary>
        public WavelengthInfo(bool variesPerRow)
        {
            _variesPerRow = variesPerRow;
        }

        public WavelengthInfo(bool variesPerRow, WavelengthType type)
            : this(variesPerRow)
        {
            SetFormat(type);
        }

        /// <summary>
        /// Set only by the constructors that fill pairs; it is false after the default,
        /// spectrum-only and variesPerRow constructors.
        /// </summary>
        public bool HasWavelengthPairs { get; private set; }
        public WavelengthFormat WavelengthFormat { get; private set; }
        public SpectrumInfo ExcitationSpectrum { get; private set; }
        public SpectrumInfo EmissionSpectrum { get; private set; }

        public bool IsExcitationSpectrum => ExcitationSpectrum != null;
        public bool IsEmissionSpectrum => EmissionSpectrum != null;
        public bool IsSpectrum => IsExcitationSpectrum || IsEmissionSpectrum;
        /// <summary>
        /// Example: two fixed pairs give true and one pair gives false; a spectrum gives false
        /// unless _variesPerRow is set.
        /// </summary>
        public bool IsMultiWavelength => _variesPerRow || (!IsSpectrum && _pairs.Count > 1);

        public object Clone()
        {
            // MemberwiseClone copies the flags and the format. The pair list and the spectra are
            // then replaced with new objects, so changing Start or End on the clone's SpectrumInfo
            // leaves this instance as it is.
            var clone = (WavelengthInfo)MemberwiseClone();
            clone._pairs = _pairs.Select(p => new WavelengthPair(p.Ex, p.Em)).ToList();
            clone.ExcitationSpectrum = ExcitationSpectrum?.Clone();
            clone.EmissionSpectrum = EmissionSpectrum?.Clone();
            return clone;
        }

        /// <summary>
        /// The only wavelength pair, or null
        /// </summary>
        public WavelengthPair GetDefaultSingleWavelengthPair()
        {
            // Returns null when there are zero pairs or several, and for any spectrum, even one
            // that carries a fixed pair.
            return !IsSpectrum && _pairs.Count == 1 ? _pairs[0] : null;
        }

        /// <summary>
        /// The fixed wavelength pairs that a user can choose from; a spectrum offers none
        /// </summary>
        public List<WavelengthPair> ToWavelengthPairList()
        {
            // Returns a copy, so a caller can change the list without changing _pairs.
            return IsSpectrum ? new List<WavelengthPair>() : _pairs.ToList();
        }

        /// <summary>
        /// Allowed start (Item1 to Item2) and end (Item3 to Item4) wavelengths of a spectral reduction
        /// </summary>
        public Tuple<int, int, int, int> GetSpectralStartEndMinMaxRanges(CalculationType calculationType)
        {
            // Uses the excitation spectrum when one is set, otherwise the emission spectrum.
            // Example: a spectrum from 400 to 700 gives (400, 700, 400, 700), so both the start
            // and the end may lie anywhere in the scanned range; with no spectrum, all four values
            // are 0.
            var spectrum = ExcitationSpectrum ?? EmissionSpectrum;
            return spectrum == null ? Tuple.Create(0, 0, 0, 0) : Tuple.Create(spectrum.Start, spectrum.End, spectrum.Start, spectrum.End);
        }

        private void SetFormat(WavelengthType type)
        {
            // Only Absorption gets a format of its own; Excitation and Emission both give None.
            WavelengthFormat = type == WavelengthType.Absorption ? WavelengthFormat.Absorption : WavelengthFormat.None;
        }
    }

    public class WavelengthPair
    {
        public WavelengthPair(int ex, int em)
        {
            Ex = ex;
            Em = em;
        }

        public int Ex { get; }
        public int Em { get; }
    }

    public class SpectrumInfo
    {
        public SpectrumInfo(int start, int end, int stepSize)
        {
            Start = start;
            End = end;
            StepSize = stepSize;
        }

        public int Start { get; set; }
        public int End { get; set; }
        public int StepSize { get; }

        public SpectrumInfo Clone()
        {
            return (SpectrumInfo)MemberwiseClone();
        }
    }
}
