namespace Brimerel.MIP.Reader.Calculations.Resources {
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Calculations {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Calculations() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brimerel.MIP.Reader.Calculations.Resources.Calculations", typeof(Calculations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Basic calculation end wavelength mismatch..
        /// </summary>
        public static string BasicCalcEndWavelengthMismatch {
            get {
                return ResourceManager.GetString("BasicCalcEndWavelengthMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Basic calculation measurement types mismatch..
        /// </summary>
        public static string BasicCalcMeasurementTypeMismatch {
            get {
                return ResourceManager.GetString("BasicCalcMeasurementTypeMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Basic calculation number of readings are not matching..
        /// </summary>
        public static string BasicCalcNumberOfResultsNotMatching {
            get {
                return ResourceManager.GetString("BasicCalcNumberOfResultsNotMatching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Basic calculation start wavelength mismatch..
        /// </summary>
        public static string BasicCalcStartWavelengthMismatch {
            get {
                return ResourceManager.GetString("BasicCalcStartWavelengthMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wells in a variable cannot have more than one replicate..
        /// </summary>
        public static string CalculationErrorInvalidReplicate {
            get {
                return ResourceManager.GetString("CalculationErrorInvalidReplicate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wells in a variable cannot have more than one sample..
        /// </summary>
        public static string CalculationErrorInvalidSample {
            get {
                return ResourceManager.GetString("CalculationErrorInvalidSample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sample in a variable must belong to a sample group in the step..
        /// </summary>
        public static string CalculationErrorInvalidSampleInGroups {
            get {
                return ResourceManager.GetString("CalculationErrorInvalidSampleInGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The sample group deos not exist in the layout..
        /// </summary>
        public static string CalculationErrorSampleGroupDoesNotExist {
            get {
                return ResourceManager.GetString("CalculationErrorSampleGroupDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculation Type &apos;{0}&apos; is not supported in this design..
        /// </summary>
        public static string CalculationTypeNotSupported {
            get {
                return ResourceManager.GetString("CalculationTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        /// 
        ///   Looks up a localized string similar to Limits conflicting at {0}.
        ///
        ///Please check that:
        ///- The limit values are higher than the previous ones.
        ///- There are no empty formulas at the limit lines (all must contain a valid
        ///formula or be completely cleared using Delete).
        ///- Formulas are not functionally equivalent to less-or-greater comparisons.
        ///
        ///Examples:
        ///
        ///                Invalid Usage                  Corrected Version
        ///...........................................................................
        ///
        ///1    &lt; #x &lt; 2
        ///2    &lt; #x &lt; 3                               1   &lt; #x &lt; 2
        ///                                           2   &lt; #x &lt; 3
        ///(limits out of order)                      (re-ordered limits)
        ///
        ///1    &lt; #x &lt; [formula] 
        ///([formula]   [formula2]
        ///is empty)
        ///
        ///1    &lt; #x &lt; [emp [rest of string was truncated]&quot;;.
        /// </summary>
        public static string ClassificationConflictingLimits {
            get {
                return ResourceManager.GetString("ClassificationConflictingLimits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Empty limit found at {0}..
        /// </summary>
        public static string ClassificationEmptyLimit {
            get {
                return ResourceManager.GetString("ClassificationEmptyLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The formula found at line {0} is invalid..
        /// </summary>
        public static string ClassificationInvalidFormula {
            get {
                return ResourceManager.GetString("ClassificationInvalidFormula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The result contains multiple curvetttes with the name {1}..
        /// </summary>
        public static string ClassificationMultipleCuvettesWithSameName {
            get {
                return ResourceManager.GetString("ClassificationMultipleCuvettesWithSameName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The result contains multiple samples with the name {1}..
        /// </summary>
        public static string ClassificationMultipleSamplesWithSameName {
            get {
                return ResourceManager.GetString("ClassificationMultipleSamplesWithSameName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot classify result used a &apos;classification&apos; formula when there are no limits defined..
        /// </summary>
        public static string ClassificationNoLimits {
            get {
                return ResourceManager.GetString("ClassificationNoLimits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Result Formula did not resolve a single value..
        /// </summary>
        public static string ClassificationNotANumber {
            get {
                return ResourceManager.GetString("ClassificationNotANumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Result found at line {0} contains a collection of values..
        /// </summary>
        public static string ClassificationReplicateMoreThanOneValues {
            get {
                return ResourceManager.GetString("ClassificationReplicateMoreThanOneValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to variable &apos;{0}&apos; was not used in the result formula..
        /// </summary>
        public static string ClassificationSampleVariableMissing {
            get {
                return ResourceManager.GetString("ClassificationSampleVariableMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Classification formula can only contain one reference to the predefined results symbol (§). The current part of the classification formula contains at least two references..
        /// </summary>
        public static string ClassificationSymbolMoreThanOnePointReferenced {
            get {
                return ResourceManager.GetString("ClassificationSymbolMoreThanOnePointReferenced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No wavelength selected..
        /// </summary>
        public static string ClassificationWavelengthNotSelected {
            get {
                return ResourceManager.GetString("ClassificationWavelengthNotSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The minimum y value or maximum ymust be greater than 0 for a four and five parameter logistic fits. Please enter a new minimum and maximum y value under graph options or analysis options.
        ///
        ///OR
        ///
        ///Please choose a different equation.
        ///.
        /// </summary>
        public static string CurveFitCustomLogisticLimitsImpossible {
            get {
                return ResourceManager.GetString("CurveFitCustomLogisticLimitsImpossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The standard curve cannot be calculated with the input data of the template. Either no concentration is assigned or the standards are too similar (e.g. same concentration values)..
        /// </summary>
        public static string CurveFitInvalidInputData {
            get {
                return ResourceManager.GetString("CurveFitInvalidInputData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logarithmic fit requires all concentrations and X values to be greater than 0..
        /// </summary>
        public static string CurveFitLogarithmicXNegative {
            get {
                return ResourceManager.GetString("CurveFitLogarithmicXNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logarithmic fit requires all measured Y values to be greater than 0 and the analysis requires quantification..
        /// </summary>
        public static string CurveFitLogarithmicYNegative {
            get {
                return ResourceManager.GetString("CurveFitLogarithmicYNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logarithmic fit requires all measured Y values to be greater than 0 and the analysis requires extrapolation..
        /// </summary>
        public static string CurveFitLogarithmicYNegativeExtrapolation {
            get {
                return ResourceManager.GetString("CurveFitLogarithmicYNegativeExtrapolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Curve fit R² is lower than the detection limit for this curve fit, please check your standards..
        /// </summary>
        public static string CurveFitLowR2 {
            get {
                return ResourceManager.GetString("CurveFitLowR2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum iterations reached..
        /// </summary>
        public static string CurveFitMaxIterationsReached {
            get {
                return ResourceManager.GetString("CurveFitMaxIterationsReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are multiple roots for the curve fit. Check standard concentrations values and measurements..
        /// </summary>
        public static string CurveFitMultipleRoots {
            get {
                return ResourceManager.GetString("CurveFitMultipleRoots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The curve fit was custom or a third party fit with no equation defined..
        /// </summary>
        public static string CurveFitNoEquation {
            get {
                return ResourceManager.GetString("CurveFitNoEquation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reciprocal fit requires all concentrations and X values to be not equal to 0..
        /// </summary>
        public static string CurveFitReciprocalXZero {
            get {
                return ResourceManager.GetString("CurveFitReciprocalXZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reciprocal fit requires all measured Y values to be not equal to 0 and the analysis requires quantification..
        /// </summary>
        public static string CurveFitReciprocalYZero {
            get {
                return ResourceManager.GetString("CurveFitReciprocalYZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more concentration values are the same. If these wells are to be used as standards, please change their concentrations in the &quot;Sample Group&quot; tab..
        /// </summary>
        public static string CurveFitSameConcentrations {
            get {
                return ResourceManager.GetString("CurveFitSameConcentrations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The curve fit component is not defined in the file..
        /// </summary>
        public static string CurveFitSavedCurveMissing {
            get {
                return ResourceManager.GetString("CurveFitSavedCurveMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too few readings exist for the current standard curve fit..
        /// </summary>
        public static string CurveFitTooFewStandards {
            get {
                return ResourceManager.GetString("CurveFitTooFewStandards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undefined standard curve fit error..
        /// </summary>
        public static string CurveFitUndefinedError {
            get {
                return ResourceManager.GetString("CurveFitUndefinedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; has data with different dimensions, please make sure that all the items in the formula step referred to have the same number of kinetic readings..
        /// </summary>
        public static string CustomFormulaBinaryOperatorMismatchingDimensions {
            get {
                return ResourceManager.GetString("CustomFormulaBinaryOperatorMismatchingDimensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; is not ready as the step &apos;{1}&apos; has not been completed..
        /// </summary>
        public static string CustomFormulaDataNotReady {
            get {
                return ResourceManager.GetString("CustomFormulaDataNotReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calculation type &apos;{0}&apos; is not compatible with &apos;{1}&apos;..
        /// </summary>
        public static string CustomFormulaDataTypeMismatch {
            get {
                return ResourceManager.GetString("CustomFormulaDataTypeMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The variable &apos;{0}&apos; is already defined in this step. Please enter a unique name..
        /// </summary>
        public static string CustomFormulaDuplicateVariable {
            get {
                return ResourceManager.GetString("CustomFormulaDuplicateVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable {0} is empty (no &quot;Sample&quot; or &quot;Sample Group&quot; selection). Please correct its selection before continuing..
        /// </summary>
        public static string CustomFormulaEmptyVariable {
            get {
                return ResourceManager.GetString("CustomFormulaEmptyVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The field &apos;{0}&apos;is not found in &apos;{1}&apos;..
        /// </summary>
        public static string CustomFormulaFieldNotFound {
            get {
                return ResourceManager.GetString("CustomFormulaFieldNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid emission wavelength in &apos;{0}&apos;..
        /// </summary>
        public static string CustomFormulaInvalidEmissionWavelength {
            get {
                return ResourceManager.GetString("CustomFormulaInvalidEmissionWavelength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid excitation wavelength in &apos;{0}&apos;..
        /// </summary>
        public static string CustomFormulaInvalidExcitationWavelength {
            get {
                return ResourceManager.GetString("CustomFormulaInvalidExcitationWavelength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid variable name &apos;{0}&apos; on a Custom formula step. Only roman letters and digits are allowed. Please choose another name..
        /// </summary>
        public static string CustomFormulaInvalidVariableName {
            get {
                return ResourceManager.GetString("CustomFormulaInvalidVariableName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid wavelength pair in &apos;{0}&apos;..
        /// </summary>
        public static string CustomFormulaInvalidWavelengthPair {
            get {
                return ResourceManager.GetString("CustomFormulaInvalidWavelengthPair", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; and &apos;{1}&apos; have kinetic readings with different iterations. Please make sure that all the items in the formula step referred to have the same iterations..
        /// </summary>
        public static string CustomFormulaKineticIterationMismatch {
            get {
                return ResourceManager.GetString("CustomFormulaKineticIterationMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic Spectrum Data type is not supported by this calculation type yet. Please make sure &apos;{0}&apos; is converted into Kinetic Data type..
        /// </summary>
        public static string CustomFormulaKineticSpectralNotSupported {
            get {
                return ResourceManager.GetString("CustomFormulaKineticSpectralNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dimension mismatch between &apos;{0}&apos; and &apos;{1}&apos;..
        /// </summary>
        public static string CustomFormulaMismatchingDataDimensions {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingDataDimensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calculation formula &apos;{0}&apos; could not be executed successfully. The order of the calculation steps “is inconsistent with the layout”..
        /// </summary>
        public static string CustomFormulaMismatchingDataOrder {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingDataOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; and &apos;{1}&apos; have data with different types, please make sure that all the items in the formula step referred to contain the same type..
        /// </summary>
        public static string CustomFormulaMismatchingDataTypes {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingDataTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; and &apos;{1}&apos; have data with different dimensions, please make sure that all the items in the formula step referred to have the same number of kinetic readings..
        /// </summary>
        public static string CustomFormulaMismatchingDimensions {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingDimensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; has different number of kinetic readings in the same well. Please make sure that all the kinetic readings referred to have the same number of kinetic readings..
        /// </summary>
        public static string CustomFormulaMismatchingKineticReadings {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingKineticReadings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If a sample group is referred by eight variables then its not supported to have sample group data dimension to be greater than 10 fields..
        /// </summary>
        public static string CustomFormulaMismatchingSampleGroupDataDimensions {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingSampleGroupDataDimensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; and &apos;{1}&apos; have spectral data with different wavelengths, please make sure that all the items in the formula step referred to have spectral data with the same wavelength ranges and gaps..
        /// </summary>
        public static string CustomFormulaMismatchingSpectrumData {
            get {
                return ResourceManager.GetString("CustomFormulaMismatchingSpectrumData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multipoint data type is not supported by this calculation type yet. Please make sure &apos;{0}&apos; is converted into Endpoint Data type..
        /// </summary>
        public static string CustomFormulaMultipointNotSupported {
            get {
                return ResourceManager.GetString("CustomFormulaMultipointNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please add at least one variable to this custom formula to select a step (results, transformation, standard curve,…) and the data to be used in the formula. You may also need to adjust the step name if you rename the step by using the formula name below, the formula name and the step name might no longer be synchronized..
        /// </summary>
        public static string CustomFormulaNoSourceStep {
            get {
                return ResourceManager.GetString("CustomFormulaNoSourceStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sample from the source step cannot reference sample from the same well..
        /// </summary>
        public static string CustomFormulaSampleMismatch {
            get {
                return ResourceManager.GetString("CustomFormulaSampleMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source step {0} not found. Please check input variables..
        /// </summary>
        public static string CustomFormulaSourceStepNotFound {
            get {
                return ResourceManager.GetString("CustomFormulaSourceStepNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Result step cannot refer to steps with an order number greater than its own order number..
        /// </summary>
        public static string CustomFormulaSourceStepOrderNumber {
            get {
                return ResourceManager.GetString("CustomFormulaSourceStepOrderNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The type of measured data does not match between &apos;{0}&apos; and &apos;{1}&apos;..
        /// </summary>
        public static string CustomFormulaSpectralDataMismatch {
            get {
                return ResourceManager.GetString("CustomFormulaSpectralDataMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spectral data type is not supported by this calculation type yet. Please make sure &apos;{0}&apos; is converted into Endpoint Data type..
        /// </summary>
        public static string CustomFormulaSpectralNotSupported {
            get {
                return ResourceManager.GetString("CustomFormulaSpectralNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single Emission Wavelength enabled without any Excitation Wavelength selected. The Excitation Wavelength must be selected as an input in order for the formula to produce an output..
        /// </summary>
        public static string CustomFormulaWavelengthNotSelected {
            get {
                return ResourceManager.GetString("CustomFormulaWavelengthNotSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wavelength pair mismatch between &apos;{0}&apos; and &apos;{1}&apos;..
        /// </summary>
        public static string CustomFormulaWavelengthPairMismatch {
            get {
                return ResourceManager.GetString("CustomFormulaWavelengthPairMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The dilution factor used is either 0 (zero) or negative..
        /// </summary>
        public static string DilutionCorrectionInvalidDilutionFactor {
            get {
                return ResourceManager.GetString("DilutionCorrectionInvalidDilutionFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Denominator is zero. Please correct the calculation formula..
        /// </summary>
        public static string DivisionByZero {
            get {
                return ResourceManager.GetString("DivisionByZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dose response fit R² is lower than the detection limit for this fit, please check your standards..
        /// </summary>
        public static string DoseResponseLowR2 {
            get {
                return ResourceManager.GetString("DoseResponseLowR2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are multiple roots for the dose response fit. Check standard concentrations values and measurements..
        /// </summary>
        public static string DoseResponseMultipleRoots {
            get {
                return ResourceManager.GetString("DoseResponseMultipleRoots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next steps must not have a formula variable that already exists in this one:.
        /// </summary>
        public static string FormulaVariableAlreadyExists {
            get {
                return ResourceManager.GetString("FormulaVariableAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error calculating step{0} : Variable {1}. Wells in a collection being passed to a formula step must have the same dimension of data (i.e endpoint, kinetic, spectral).
        /// </summary>
        public static string FormulaVariableError {
            get {
                return ResourceManager.GetString("FormulaVariableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The average calculation cannot be performed with variables of different measurement dimensions.
        /// </summary>
        public static string FormulaVariableSampleAverageDataDimensionMismatch {
            get {
                return ResourceManager.GetString("FormulaVariableSampleAverageDataDimensionMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The average calculation cannot be performed with present variables. Variables must reference wells inside an associated sample group or the same sample associated with a variable of replicate functions..
        /// </summary>
        public static string FormulaVariableSampleAverageInvalidReplicates {
            get {
                return ResourceManager.GetString("FormulaVariableSampleAverageInvalidReplicates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The average calculation cannot be performed with variables that have different readings quantity.
        /// </summary>
        public static string FormulaVariableSampleAverageIterationMismatch {
            get {
                return ResourceManager.GetString("FormulaVariableSampleAverageIterationMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The average calculation can only be performed with variables that referrer to the same samples/wells and with the same spectral data..
        /// </summary>
        public static string FormulaVariableSampleAverageWavelengthMismatch {
            get {
                return ResourceManager.GetString("FormulaVariableSampleAverageWavelengthMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calculation parameter mode on the input steps are incompatible..
        /// </summary>
        public static string GeneralDataIncompatible {
            get {
                return ResourceManager.GetString("GeneralDataIncompatible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contains invalid source data.
        /// </summary>
        public static string GeneralInvalidSourceData {
            get {
                return ResourceManager.GetString("GeneralInvalidSourceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source data is missing..
        /// </summary>
        public static string GeneralMissingSourceData {
            get {
                return ResourceManager.GetString("GeneralMissingSourceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculation has not been performed..
        /// </summary>
        public static string GeneralNotCalculated {
            get {
                return ResourceManager.GetString("GeneralNotCalculated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wavelength(s) is invalid.
        /// </summary>
        public static string GraphInvalidWavelength {
            get {
                return ResourceManager.GetString("GraphInvalidWavelength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic Spectral Data type is not supported by Graphs..
        /// </summary>
        public static string GraphKineticSpectralDataNotSupported {
            get {
                return ResourceManager.GetString("GraphKineticSpectralDataNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multipoint data is not supported by the graphs tool yet..
        /// </summary>
        public static string GraphMultipointDataIsNotSupported {
            get {
                return ResourceManager.GetString("GraphMultipointDataIsNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a well in the plate layout..
        /// </summary>
        public static string GraphWellMustBeSelected {
            get {
                return ResourceManager.GetString("GraphWellMustBeSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a well that belong to a sample..
        /// </summary>
        public static string GraphWellMustHaveSample {
            get {
                return ResourceManager.GetString("GraphWellMustHaveSample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Graph Well not found..
        /// </summary>
        public static string GraphWellNotFound {
            get {
                return ResourceManager.GetString("GraphWellNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;Baseline Points&apos; is too high, larger than the row size (kinetic readings)..
        /// </summary>
        public static string KineticBaselinePointsTooHigh {
            get {
                return ResourceManager.GetString("KineticBaselinePointsTooHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic data type is not supported by this calculation type..
        /// </summary>
        public static string KineticDataNotSupported {
            get {
                return ResourceManager.GetString("KineticDataNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid windows size due the number of readings in this experiment..
        /// </summary>
        public static string KineticInvalidWindowsSize {
            get {
                return ResourceManager.GetString("KineticInvalidWindowsSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The input data is not valid; please verify that there are no negative interval times in the protocol definition..
        /// </summary>
        public static string KineticNegativeTime {
            get {
                return ResourceManager.GetString("KineticNegativeTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic reading is impossible..
        /// </summary>
        public static string KineticReadingImpossible {
            get {
                return ResourceManager.GetString("KineticReadingImpossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic reading is not a number..
        /// </summary>
        public static string KineticReadingsImpossible {
            get {
                return ResourceManager.GetString("KineticReadingsImpossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic Spectral data type is not supported by this calculation type..
        /// </summary>
        public static string KineticSpectralDataNotSupported {
            get {
                return ResourceManager.GetString("KineticSpectralDataNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Baseline is not a number. Try using a larger number of baselining points or a different calculation type..
        /// </summary>
        public static string KineticTimeToChangeBaseZeroRelative {
            get {
                return ResourceManager.GetString("KineticTimeToChangeBaseZeroRelative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kinetic Readings data is invalid for performing the calculation..
        /// </summary>
        public static string KineticTimeToChangeCalculationFailed {
            get {
                return ResourceManager.GetString("KineticTimeToChangeCalculationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time to change is invalid with zero change in the readings..
        /// </summary>
        public static string KineticTimeToChangeZeroChangeInvalid {
            get {
                return ResourceManager.GetString("KineticTimeToChangeZeroChangeInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This step requires more items to be referenced in to create a result..
        /// </summary>
        public static string MoreItemsNeeded {
            get {
                return ResourceManager.GetString("MoreItemsNeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multipoint data type is not supported by this calculation type..
        /// </summary>
        public static string MultipointDataNotSupported {
            get {
                return ResourceManager.GetString("MultipointDataNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculation stopped due to error in maximum value..
        /// </summary>
        public static string NormalizationMaxError {
            get {
                return ResourceManager.GetString("NormalizationMaxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Normalization sample cannot be found..
        /// </summary>
        public static string NormalizationSampleMissing {
            get {
                return ResourceManager.GetString("NormalizationSampleMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no target group defined in the input steps..
        /// </summary>
        public static string NoTargetGroupDefined {
            get {
                return ResourceManager.GetString("NoTargetGroupDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The comparison in the Quality Control step cannot be evaluated..
        /// </summary>
        public static string QCErrorCannotEvaluateComparison {
            get {
                return ResourceManager.GetString("QCErrorCannotEvaluateComparison", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value formula in the Quality Control step cannot be evaluated..
        /// </summary>
        public static string QCErrorCannotEvaluateValueFormula {
            get {
                return ResourceManager.GetString("QCErrorCannotEvaluateValueFormula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not parse sample name in step {0}. Make sure the expected parts exist in the result name..
        /// </summary>
        public static string QCErrorCouldNotParseSampleName {
            get {
                return ResourceManager.GetString("QCErrorCouldNotParseSampleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A cuvette in a QC Variable already defines a variable. Only one variable per Cuvette is allowed..
        /// </summary>
        public static string QCErrorCuvetteHasAlreadyVariable {
            get {
                return ResourceManager.GetString("QCErrorCuvetteHasAlreadyVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calculation of a variable in step &apos;{0}&apos; did not result in a value (variable {1})..
        /// </summary>
        public static string QCErrorEvaluateFormulaNoResult {
            get {
                return ResourceManager.GetString("QCErrorEvaluateFormulaNoResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calculation of a variable in step &apos;{0}&apos; did not result in a number (variable {1})..
        /// </summary>
        public static string QCErrorEvaluateFormulaNotANumber {
            get {
                return ResourceManager.GetString("QCErrorEvaluateFormulaNotANumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calculation of a variable in step &apos;{0}&apos; did not produce a concrete result. Please adjust the selected source data to refer to a single values (variable {1})..
        /// </summary>
        public static string QCErrorEvaluateFormulaResultIsCollection {
            get {
                return ResourceManager.GetString("QCErrorEvaluateFormulaResultIsCollection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The order of the steps is not notifying the Quality Control steps of the new order items..
        /// </summary>
        public static string QCErrorNoOrderItems {
            get {
                return ResourceManager.GetString("QCErrorNoOrderItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are no valid source rows in the QC source step..
        /// </summary>
        public static string QCErrorNoValidSourceRows {
            get {
                return ResourceManager.GetString("QCErrorNoValidSourceRows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No variables have been defined..
        /// </summary>
        public static string QCErrorNoVariablesCreated {
            get {
                return ResourceManager.GetString("QCErrorNoVariablesCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The result of the evaluation of a variable did result in a non-number type value..
        /// </summary>
        public static string QCErrorResultNotANumber {
            get {
                return ResourceManager.GetString("QCErrorResultNotANumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Result of QC formula is not boolean.
        /// </summary>
        public static string QCErrorResultNotBoolean {
            get {
                return ResourceManager.GetString("QCErrorResultNotBoolean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sample for Quality control step is null..
        /// </summary>
        public static string QCErrorSampleIsNull {
            get {
                return ResourceManager.GetString("QCErrorSampleIsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Variable name defined ({0})..
        /// </summary>
        public static string QCErrorVariableName {
            get {
                return ResourceManager.GetString("QCErrorVariableName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fuction {0} used on variable {1} requires replicates..
        /// </summary>
        public static string QCErrorVariableNotCollectionOfReplicates {
            get {
                return ResourceManager.GetString("QCErrorVariableNotCollectionOfReplicates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wildcad (&quot;*&quot;) not allowed for this step in current source parameter..
        /// </summary>
        public static string QCErrorWildcardNotAllowed {
            get {
                return ResourceManager.GetString("QCErrorWildcardNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Formula.
        /// </summary>
        public static string QCFormulaLabel {
            get {
                return ResourceManager.GetString("QCFormulaLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message.
        /// </summary>
        public static string QCMessageLabel {
            get {
                return ResourceManager.GetString("QCMessageLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rule.
        /// </summary>
        public static string QCRuleLabel {
            get {
                return ResourceManager.GetString("QCRuleLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source is not valid. Please correct the selection..
        /// </summary>
        public static string QCSourceNotValid {
            get {
                return ResourceManager.GetString("QCSourceNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable Name.
        /// </summary>
        public static string QCVariableNameLabel {
            get {
                return ResourceManager.GetString("QCVariableNameLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spectral data type is not supported by this calculation type..
        /// </summary>
        public static string SpectralDataNotSupported {
            get {
                return ResourceManager.GetString("SpectralDataNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected data in this calculation is not Spectral..
        /// </summary>
        public static string SpectralReductionDataNotSpectral {
            get {
                return ResourceManager.GetString("SpectralReductionDataNotSpectral", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Correction wavelength is out of the available range..
        /// </summary>
        public static string WavelengthOutOfRangeError {
            get {
                return ResourceManager.GetString("WavelengthOutOfRangeError", resourceCulture);
            }
        }
    }
}
