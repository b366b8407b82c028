namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Specifies that an output will not be <see langword="null" /> even if the
    /// corresponding type allows it.
    /// </summary>
    [AttributeUsage (AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    sealed class NotNullAttribute : Attribute
    {
        /// <summary>
        /// The compiler's nullable analysis recognises these attributes by full name, so this
        /// internal copy works only while the namespace and class names stay exact.
        /// </summary>
        public NotNullAttribute ()
        {
        }
    }
    /// <summary>
    /// Specifies that the output will be non-null if the named parameter is non-null.
    /// </summary>
    [AttributeUsage (AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    sealed class NotNullIfNotNullAttribute : Attribute
    {
        /// <summary>
        /// Must match a parameter's name, and nameof keeps it correct across renames.
        /// </summary>
        public NotNullIfNotNullAttribute (string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
