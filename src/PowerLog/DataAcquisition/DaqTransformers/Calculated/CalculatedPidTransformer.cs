/*
 * Expands calculated pids into the pids they depend on, and produces their samples from those
 * inputs. EnumeratePids must run before the other methods: it loads calculated pids through the
 * located loader, stores one calculation delegate per pid in Calculate, and lists a calculated pid
 * only when all of its dependencies are present. TransformPids then adds dependencies to start and
 * stop requests. TransformSamples looks up the stored delegate for each calculated sample and
 * replaces that sample's source with the computed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DataAcquisition.DaqTransformers.Interfaces;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;

namespace DataAcquisition.DaqTransformers.Calculated
{
    [IOCBinder(typeof(IDaqInjectableComponent))]
    public class CalculatedPidTransformer : IDaqTransformer
    {
        public string Name
        {
            get
            {
                return "Calculated";
            }
        }

        [IOCProperty]
        private ICalculatedPidLoader Loader { get; set; }

        [IOCProperty]
        private IPidLoaderLocator LoaderLocator { get; set; }

        /// <summary>
        /// Calculated pids returned by the most recent EnumeratePids call; each call replaces them.
        /// </summary>
        private IEnumerable<IPid> CalculatedDatabasePids;

        /// <summary>
        /// One delegate per calculated pid, filled by EnumeratePids; TransformSamples indexes it
        /// directly, so a calculated pid that was never enumerated throws KeyNotFoundException.
        /// </summary>
        private Dictionary<IPid, CalculatedDaqDelegate> Calculate;

        public CalculatedPidTransformer()
        {
            CalculatedDatabasePids = new IPid[] { };
            Calculate = new Dictionary<IPid, CalculatedDaqDelegate>();
        }
        
        /// <summary>
        /// Adds the dependencies of the Calculated Pids in the changeset to the Pids to start/stop
        /// </summary>
        /// <param name="changeset"></param>
        /// <returns></returns>
        public PidChangeset TransformPids(PidChangeset changeset)
        {
            // ignore special conditions
            if ((object)changeset == (object)PidChangeset.StopAll)
            {
                // Reference comparison: only the shared StopAll instance is returned untouched, so
                // its lists are never extended.
                return changeset; //nothing to do
            }

            // Dependencies are appended as they are, so a pid shared by two calculated pids or
            // already requested appears more than once; ToList materialises the query before
            // AddRange, so the list is not changed while it is being enumerated.
            changeset.PidsToStart.AddRange(changeset.PidsToStart.Where(p => p.ProviderName == "Calculated").SelectMany(p => p.GetTypedMetadata<CalculatedPidMetadata>().PidDependencies).ToList());
            changeset.PidsToStop.AddRange(changeset.PidsToStop.Where(p => p.ProviderName == "Calculated").SelectMany(p => p.GetTypedMetadata<CalculatedPidMetadata>().PidDependencies).ToList());

            return changeset;
        }

        public CachedSample[] TransformSamples(CachedSample[] samples)
        {
            // Samples are modified in place and the same array is returned.
            for (int i = 0; i < samples.Length; i++)
            {
                CachedSample s = samples[i];

                if (s.Pid.ProviderName == "Calculated") // calculate samples only
                {
                    IPid[] dependencies = s.Pid.GetTypedMetadata<CalculatedPidMetadata>().PidDependencies; // should already be loaded
                    List<CachedSample> inputs = new List<CachedSample>();
                    foreach (var pid in dependencies)
                    {
                        // Every dependency's sample must be in the same array; First throws
                        // InvalidOperationException if one is missing.
                        var dependency = samples.First(x => x.Pid.Equals(pid)); // find the first match or throw
                        inputs.Add(dependency);
                    }

                    // Example: inputs with Refreshed false at 10:00 and true at 10:02 give
                    // anyRefreshed true and lastUpdated 10:02; if any input has Refreshed null,
                    // the loop stops and no value is computed.
                    bool anyRefreshed = false;
                    bool allSet = true;
                    DateTime lastUpdated = DateTime.MinValue;
                    foreach (var sdata in inputs)
                    {
                        if(sdata.Refreshed == null)
                        {
                            allSet = false;
                            break;
                        }
                        if (sdata.Refreshed.GetValueOrDefault())
                        {
                            anyRefreshed = true;                            
                        }
                        if (sdata.Timestamp > lastUpdated)
                        {
                            lastUpdated = sdata.Timestamp;
                        }                        
                    }

                    if (allSet && anyRefreshed) // All inputs have been updated
                    {
                        // Names come from each dependency's ToString and values from its source,
                        // which must be a DaqSample<double> or the cast throws; both arrays follow
                        // dependency order.
                        string[] argNames = new string[inputs.Count()];
                        double[] argValues = new double[inputs.Count()];

                        for (int j = 0; j < inputs.Count(); j++)
                        {
                            argNames[j] = inputs[j].Pid.ToString();
                            argValues[j] = ((DaqSample<double>)inputs[j].Source).Value;
                        }

                        // The computed sample takes the newest input timestamp rather than the
                        // current time.
                        var calc = new DaqSample<double>(s.Pid, lastUpdated, Calculate[s.Pid].Invoke(argNames, argValues));
                        s.Source = calc;
                        s.Refreshed = true;
                    }
                }
            }

            return samples;
        }

        public void EnumeratePids(IEnumerable<IPid> inputs, EnumerationDelegate onEnumeration)
        {
            // Exceptions are captured and passed to the callback instead of propagating; the
            // callback runs in finally, so it fires once with whatever outputPids holds at that
            // point.
            Exception rval = null;
            var outputPids = new List<IPid>();
            try
            {
                if (inputs != null)
                {
                    outputPids.AddRange(inputs);
                }
                var calculatedLoader = LoaderLocator.Locate("Calculated");
                CalculatedDatabasePids = calculatedLoader.LoadOrSupplementPids(outputPids);

                foreach (IPid calcPid in CalculatedDatabasePids)
                {
                    // A null delegate is replaced by DefaultCalculateHandler and the exception
                    // then ends the loop, leaving later pids without a delegate; the callback
                    // still receives the input pids but no calculated ones.
                    Calculate[calcPid] = Loader.LoadDelegate(calcPid);
                    if (Calculate[calcPid] == null)
                    {
                        Calculate[calcPid] = new CalculatedDaqDelegate(DefaultCalculateHandler);
                        throw new Exception(calcPid.ToString() + " failed to load its Calculate delegate.");
                    }
                }

                // Add the calculated pid only if its dependencies are included.
                var addedCalculatedPids = CalculatedDatabasePids.ToList().Where(cp =>
                {
                    IPid[] dependencies = cp.GetTypedMetadata<CalculatedPidMetadata>().PidDependencies;

                    // Example: a calculated pid depending on A and B is listed only if both A and
                    // B are already in outputPids; the test runs before any calculated pid is
                    // appended.
                    return dependencies.All(dp => outputPids.Contains(dp));
                }).ToList();
                if(addedCalculatedPids.Count > 0)
                {
                    outputPids.AddRange(addedCalculatedPids);
                }                
            }
            catch(Exception ex)
            {
                rval = ex;
            }
            finally
            {
                onEnumeration(outputPids, rval);
            }
        }

        /// <summary>
        /// Fallback stored when loading a delegate fails; it ignores its arguments and returns -1.
        /// </summary>
        private double DefaultCalculateHandler(string[] argNames, double[] argValues)
        {
            return -1;
        }
    }
}
