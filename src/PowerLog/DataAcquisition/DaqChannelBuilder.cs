/*
 * Builds channels fluently by searching an actor pool and collecting actors into a chain.
 * LocateStatic picks the first actor whose Name matches a regex and, when arguments are given, may
 * swap in a parameterized instance. Each Locate or Append returns a new builder with its own list,
 * so earlier builders keep their chains. Build turns the collected list into a DaqChannelChain,
 * names it from the actor names and registers it with the shared DataAcquisitionCore. The actor
 * pool and the core are handed on unchanged to every builder made from this one.
 */
namespace DataAcquisition
{
    using global::Common;
    using DataAcquisition.Interfaces;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The DaQ channel builder is a way to fluently define user requested chains of components that signals will be passed through between the <see cref="IDaqProvider"/> and the user.
    /// </summary>
    [IOCBinder(typeof(IDaqChannelBuilder))]
    public class DaqChannelBuilder : IDaqChannelBuilder
    {
        /// <summary>
        /// Pool searched by Locate and Append; Dispose sets it to null.
        /// </summary>
        private IEnumerable<IDaqActor> Actors;
        private List<IDaqActor> IncompleteChain;
        private DataAcquisitionCore DataAcquisitionCore;
        /// <summary>
        /// Counts Build calls on this instance so that later channel names get a numeric suffix.
        /// </summary>
        int Builds;

        internal DaqChannelBuilder(List<IDaqActor> incompleteChain, IEnumerable<IDaqActor> injectedActors, DataAcquisitionCore dataAcquisition)
        {
            Actors = injectedActors;
            IncompleteChain = incompleteChain;
            DataAcquisitionCore = dataAcquisition;
        }

        /// <summary>
        /// The first match in enumeration order wins; IsMatch is unanchored, so "Log" matches
        /// "MyLogReader". Throws KeyNotFoundException when nothing matches or the parameterized
        /// actor returns null, so callers never get null back.
        /// </summary>
        internal static IDaqActor LocateStatic(string regex, object arguments, IEnumerable<IDaqActor> providers)
        {
            IDaqActor match = null;
            Regex regularExpression = new Regex(regex);
            foreach (IDaqActor provider in providers)
            {
                if (regularExpression.IsMatch(provider.Name))
                {
                    match = provider;
                    break;
                }
            }

            if (match != null && arguments != null)
            {
                // Arguments only reach IDaqParameterizedActor; any other matching actor is
                // returned as is and the arguments are ignored.
                if (match is IDaqParameterizedActor)
                {
                    match = ((IDaqParameterizedActor)match).CreateWithArguments(arguments); // could still return null.
                }
            }

            if (match == null)
            {
                throw new KeyNotFoundException("Unable to find DAQ actor with pattern '" + regex + "'.");
            }

            return match;
        }

        public IDaqChannelBuilder Locate(string regex)
        {
            return Locate(regex, null);
        }

        /// <summary>
        /// Starts a fresh single-actor chain; this builder's own chain is not carried over.
        /// </summary>
        public IDaqChannelBuilder Locate(string regex, object arguments)
        {
            IDaqActor match = LocateStatic(regex, arguments, Actors);
            return new DaqChannelBuilder(new List<IDaqActor>() { match }, Actors, DataAcquisitionCore);
        }

        public IDaqChannelBuilder Append(IDaqChannelBuilder consumer)
        {
            // The cast means only DaqChannelBuilder instances can be appended. This chain comes
            // first, then the consumer's chain, copied into a new list so neither source builder
            // changes.
            return new DaqChannelBuilder(IncompleteChain.Concat(((DaqChannelBuilder)consumer).IncompleteChain).ToList(), Actors, DataAcquisitionCore);
        }

        public IDaqChannelBuilder Append(string regex)
        {
            return Append(regex, null);
        }

        public IDaqChannelBuilder Append(string regex, object arguments)
        {
            IDaqChannelBuilder match = Locate(regex, arguments);

            if (match == null)
                throw new KeyNotFoundException("Unable to find provider with pattern '" + regex + "'.");

            return Append(match);
        }

        public IDaqChannel Build()
        {
            // Actors named "A" and "B" give "/A/B"; a second Build on the same builder gives
            // "/A/B2".
            var name = IncompleteChain.Aggregate("", (a, da) => a + "/" + da.Name);
            if (++Builds > 1)
            {
                name += Builds.ToString();
            }

            var chain = new DaqChannelChain(IncompleteChain);
            chain.Name = name;
            DataAcquisitionCore.RegisterDaqChannel(chain);
            return chain;
        }

        public void Dispose()
        {
            IncompleteChain.Clear();
            Actors = null;
        }
    }
}
