using System;
using System.Linq;
using Brimerel.MIP.Reader.Calculations.Resources;

namespace Brimerel.MIP.Reader.Calculations.General
{
    /// <summary>
    /// Class to store calculation error shown on screen during calculation of step
    /// </summary>
    public class VariableError
    {
        /// <summary>
        /// constructor
        /// </summary>
        public VariableError()
        {
            // Starts at -1 so an error not tied to one collection element is distinct from index
            // 0, which is a valid first element; assign a real index only for collection
            // variables.
            CollectionIndex = -1;
        }

        /// <summary>
        /// Step Id is the ID of FormulaStep
        /// </summary>
        public Guid StepId
        {
            get; set;
        }

        /// <summary>
        /// Variable index in case of collection.
        /// </summary>
        public int CollectionIndex
        {
            get; set;
        }

        /// <summary>
        /// error string prepared from step and variable detail with exception detail
        /// </summary>
        public string Message
        {
            get; set;
        }
    }
}
