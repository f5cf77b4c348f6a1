namespace Brimerel.MIP.Platform.Common.FormulaCalculator.Tokens.Operators
{
    /// <summary>
    /// What an operator or function does.
    /// </summary>
    public enum OperatorType
    {
        /// <summary>Unary plus.</summary>
        Positive,
        /// <summary>Unary minus.</summary>
        Negative,
        /// <summary>Logical not, <c>!</c>.</summary>
        Not,

        /// <summary><c>+</c></summary>
        Add,
        /// <summary><c>-</c></summary>
        Subtract,
        /// <summary><c>*</c></summary>
        Multiply,
        /// <summary><c>/</c></summary>
        Divide,
        /// <summary><c>^</c>, right-associative.</summary>
        Power,

        /// <summary><c>&gt;</c></summary>
        Greater,
        /// <summary><c>&gt;=</c></summary>
        GreaterOrEqual,
        /// <summary><c>&lt;</c></summary>
        Less,
        /// <summary><c>&lt;=</c></summary>
        LessOrEqual,
        /// <summary><c>==</c></summary>
        Equal,
        /// <summary><c>!=</c></summary>
        NotEqual,
        /// <summary><c>&amp;&amp;</c></summary>
        And,
        /// <summary><c>||</c></summary>
        Or,

        /// <summary>AVG, MEAN.</summary>
        Average,
        /// <summary>SUM.</summary>
        Sum,
        /// <summary>SD: sample standard deviation (n - 1).</summary>
        StandardDeviation,
        /// <summary>CV: 100 * SD / mean, in percent.</summary>
        CoefficientOfVariation,
        /// <summary>MIN.</summary>
        Min,
        /// <summary>MAX.</summary>
        Max,
        /// <summary>ABS.</summary>
        Abs,
        /// <summary>SQRT.</summary>
        Sqrt,
        /// <summary>LOG, base 10.</summary>
        Log,
        /// <summary>LN, natural logarithm.</summary>
        Ln,
        /// <summary>EXP.</summary>
        Exp,

        /// <summary><c>(</c></summary>
        OpenParenthesis,
        /// <summary><c>)</c></summary>
        CloseParenthesis,
        /// <summary><c>,</c> between function arguments.</summary>
        ArgumentSeparator
    }
}
