using System;

namespace Common
{
    /// <summary>
    /// How the <see cref="DILocator"/> creates the class bound to a contract.
    /// </summary>
    public enum IOCBinderPolicy
    {
        /// <summary>One instance, shared by everyone that asks for the contract.</summary>
        Shared,
        /// <summary>A new instance each time the contract is asked for.</summary>
        Transient,
        /// <summary>A new instance for each class that depends on the contract.</summary>
        InstancePerDependency,
        /// <summary>The one implementation of the contract, shared.</summary>
        SingleInterfaceImplementation
    }

    /// <summary>
    /// Binds the class to a contract, so that the <see cref="DILocator"/> hands it out for that contract.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class IOCBinderAttribute : Attribute
    {
        public IOCBinderAttribute(Type contract, IOCBinderPolicy policy = IOCBinderPolicy.Shared)
        {
            Contract = contract;
            Policy = policy;
        }

        public Type Contract { get; }

        public IOCBinderPolicy Policy { get; }
    }

    /// <summary>
    /// The property is filled by the <see cref="DILocator"/> with the class bound to its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IOCPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// The IEnumerable property is filled by the <see cref="DILocator"/> with every class bound to its element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IOCImportManyAttribute : Attribute
    {
    }

    /// <summary>
    /// The <see cref="DILocator"/> creates the class with this constructor, its arguments located by their types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class IOCConstructorAttribute : Attribute
    {
    }
}
