/*
 * A user-facing error or warning record tied to a step, with category and severity enums whose
 * alias names share values.
 */
using System;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// An error or warning that a step reports to the user
    /// </summary>
    public class ValidationError
    {
        public ValidationError()
        {
            // A default error points at no collection item, since 0 would be the first item.
            CollectionIndex = -1;
        }

        public ValidationErrorCategory Category { get; set; }
        public Severity Severity { get; set; }
        public string Message { get; set; }
        public string Property { get; set; }
        public Guid StepId { get; set; }
        public Guid SampleGroup { get; set; }
        public int CollectionIndex { get; set; }
        public Guid StepCausingError { get; set; }
    }

    public enum ValidationErrorCategory
    {
        General,
        Calculation,
        /// <summary>
        /// Calculations is the same value as Calculation, so MissingData stays 2.
        /// </summary>
        Calculations = Calculation,
        MissingData,
        DesignerError,
        Step,
        StepWarning,
        Configuration,
        Data
    }

    public enum Severity
    {
        Error,
        Red = Error,
        Warning,
        Yellow = Warning
    }
}
