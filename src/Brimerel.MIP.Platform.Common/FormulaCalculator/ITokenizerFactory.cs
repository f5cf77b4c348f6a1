using System.Collections.Generic;
using Brimerel.MIP.Platform.Common.FormulaCalculator.Tokenizer;

namespace Brimerel.MIP.Platform.Common.FormulaCalculator
{
    /// <summary>
    /// Supplies the tokenizers of a <see cref="FormulaCalculator"/>; the list order breaks ties between them.
    /// </summary>
    public interface ITokenizerFactory
    {
        /// <summary>
        /// Creates the tokenizers, in order of preference.
        /// </summary>
        IList<ITokenizer> CreateTokenizers();
    }
}
