using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.ComponentModel.Composition;

using Common;

using DataAcquisition.Interfaces;

namespace DataAcquisition {
    [IOCBinder(typeof(IPidLoaderLocator), IOCBinderPolicy.InstancePerDependency)]
    public class PidLoaderLocator : IPidLoaderLocator {
        [IOCImportMany]
        private IEnumerable<IPidLoader> PidLoaders { get; set; }

        /// <summary>
        /// Find the first PidLoader whose Owner name matches the expression.
        /// </summary>
        /// <param name="regex">Only loaders that match the name of their Owner with this expression will be returned</param>
        /// <returns>A proper PidLoader or null.</returns>
        public IPidLoader Locate(string regex) {
            IPidLoader loader = null;
            // Builds a new Regex on each call, and an invalid pattern throws ArgumentException.
            // The pattern is not anchored, so a match anywhere in the owner name counts.
            Regex regex1 = new Regex(regex);
            // When several loaders match, their order in PidLoaders decides which one is returned.
            foreach (var l in PidLoaders) {
                if (regex1.IsMatch(l.DaqActorOwner)) {
                    loader = l;
                    break;
                }
            }
            return loader;
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing matches.
        /// </summary>
        public List<IPidLoader> LocateMany(string regex) {
            var loaders = new List<IPidLoader>();
            Regex regex1 = new Regex(regex);
            foreach (var l in PidLoaders) {
                if (regex1.IsMatch(l.DaqActorOwner)) {
                    loaders.Add(l);
                }
            }
            return loaders;
        }
    }
}
