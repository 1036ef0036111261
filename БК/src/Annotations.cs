using System;

namespace БК.Annotations
{
    /// <summary>
    /// Indicates that the value of marked element can be <c>null</c>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public sealed class CanBeNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the value of marked element can never be <c>null</c>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method builds string by format pattern and (optional) arguments.
    /// Parameter, which contains format string, should be given in constructor. The format string
    /// should be in <see cref="string.Format(string,object[])"/>-like form
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // Stored verbatim and not matched against the method's parameter list, so a renamed
            // parameter leaves this name stale.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Only the constructor assigns this, so the value is fixed once the attribute is built.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the function argument should be string literal and match one
    /// of the parameters of the caller function. For example, ReSharper annotates
    /// the parameter of <see cref="System.ArgumentNullException"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// This form leaves ParameterName null, which is distinct from naming a parameter.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute() {}

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            // The name is not checked against the marked method's parameters here.
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }

    /// <summary>
    /// Describes dependency between method input and output
    /// </summary>
    /// <syntax><![CDATA[
    /// Function Definition Table syntax:
    ///
    /// FDT      ::== FDTRow [;FDTRow]*
    /// FDTRow   ::== Input => Output | Output <= Input
    /// Input    ::== ParameterName: Value [, Input]*
    /// Output   ::== [ParameterName: Value]* {halt|stop|void|nothing|Value}
    /// Value    ::== true | false | null | notnull | canbenull
    /// ]]></syntax>
    /// <examples><![CDATA[
    /// Method does not use or modify content of the file: [ContractAnnotation("=> halt")]
    /// Method returns true if the parameter is null, and false otherwise: [ContractAnnotation("null => true; notnull => false")]
    /// Method just returns the parameter without any changes: [ContractAnnotation("notnull => notnull; null => null")]
    /// Method throws exception if conditions are not satisfied: [ContractAnnotation("condition:false => throw")]
    /// Method terminates the execution if the file does not exists: [ContractAnnotation("s:null => stop")]
    /// Method ensures people argument is not null, otherwise throws an exception: [ContractAnnotation("people:null => throw")]
    /// ]]></examples>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        /// <summary>
        /// The one-argument form passes false for forceFullStates, so a contract written with only
        /// a string never forces full states.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string contract)
            : this(contract, false) {}

        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
        {
            // The contract text is stored as given; nothing here parses it or checks it against
            // the FDT syntax, so a malformed row is only seen by whatever reads the attribute.
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        /// <summary>
        /// Both properties are set only by the two-argument constructor, which the one-argument
        /// form also goes through.
        /// </summary>
        public string Contract { get; private set; }
        public bool ForceFullStates { get; private set; }
    }

    /// <summary>
    /// Indicates that marked element should be localized or not
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// With no argument, the element counts as requiring localization; false must be passed
        /// explicitly to mark it as not localized.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) {}

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates that the value of marked type (or its descendants) 
    /// cannot be compared using '==' equality operator.
    /// There is a bunch of well-known types which are comparable
    /// by '==' by default: all enums, all numeric types, DateTime;
    /// in addition, types with overloaded equality operator are comparable as well
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface,
      AllowMultiple = false, Inherited = true)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }
}
