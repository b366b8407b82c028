namespace DataAcquisition
{
    using Common.Interfaces;
    using Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Microsoft.Toolkit.Mvvm.ComponentModel;

    /// <summary>
    /// A base Pid that can be set up by a provider to house metadata.
    /// </summary>
    public abstract class PidBase : ObservableObject, IPid
    {
        // Lets keep it as object values for as long as we can. the type specific handling of PIDs may be handled in a typed PID plugin. 
        public virtual IList<PidMetadata> Metadata { get; protected set; } = new List<PidMetadata>();
        public virtual string PidSource { get; protected set; }
        public virtual string Name { get; protected set; }
        public virtual string ProviderName { get; protected set; }

        public PidBase() { }
        public PidBase(string provider, string name)
        {
            ProviderName = provider;
            Name = name;
            PidSource = string.Empty;
        }

        public PidBase(string provider, string name, string pidSource)
        {
            ProviderName = provider;
            Name = name;
            PidSource = pidSource;
        }

        /// <summary>
        /// Equality compares hashes of the PidSource and Name string. ProviderName is ignored, so
        /// PIDs from different providers with the same source and name compare equal.
        /// </summary>
        public virtual bool Equals(IPid otherPid)
            => GetHashCode() == otherPid?.GetHashCode();



        /// <summary>
        /// Any sample that is not DaqSample&lt;double&gt; throws InvalidCastException unless a
        /// subclass overrides this.
        /// </summary>
        public virtual object Value(IDaqSample sample)
            => ((DaqSample<double>)sample).Value;

        public override string ToString()
            => StringInternal();

        public override int GetHashCode()
            => StringInternal().GetHashCode();

        public override bool Equals(object other)
        {
            if (other is IPid) return Equals((IPid)other);
            return base.Equals(other);
        }

        /// <summary>
        /// For source "A" and name "B" this gives "A\B". A null PidSource, as left by the
        /// parameterless constructor, concatenates as empty.
        /// </summary>
        protected virtual string StringInternal()
            => PidSource + "\\" + Name;

        public virtual string GetPath()
            => "/";


        public virtual string GetDisplayName()
            => Name;

        public virtual string GetDescription()
            => string.Empty;

        public virtual string GetUnit()
            => string.Empty;
    }
}
