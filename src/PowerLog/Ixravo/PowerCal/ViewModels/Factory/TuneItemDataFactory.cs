/*
 * Creates tune-item data objects for calibration items and caches them per bucket, keyed by item
 * Id. New checks that the tune and fixed items are compatible, optionally returns the cached
 * object for the tune item's Id in the bucket, and otherwise builds a data class chosen by the
 * tune item's runtime type and stores it. The outer registry key is the bucket (the moduleType
 * argument) and the inner key is the data Id. MEF creates one shared instance per container, so
 * every importer sees the same cache.
 */
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces.Factory;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Ixravo.PowerCal.ViewModels.Factory
{
    [Export(typeof(ITuneItemDataFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class TuneItemDataFactory : ITuneItemDataFactory
    {
        public const string GlobalBucket = "global";

        public Dictionary<string, Dictionary<string, IBaseTuneItemData>> TuneDataRegistry
        {
            get
            {
                // Hands out a two-level copy, so adding or removing entries in the result leaves
                // the registry unchanged; the data objects in it are the same instances.
                return _TuneDataRegistry.ToDictionary(kv =>kv.Key, kv => new Dictionary<string, IBaseTuneItemData>(kv.Value));
            }
        }

        private bool IsTypeMatch(object inst, System.Type matchType)
        {
            // A null type counts as a match.
            if (matchType == null)
            {
                return true;
            }

            return matchType.IsInstanceOfType(inst);
        }

        public Dictionary<string, Dictionary<string, IBaseTuneItemData>> _TuneDataRegistry = new Dictionary<string, Dictionary<string, IBaseTuneItemData>>();

        public TuneItemDataFactory()
        {}

        public void ClearRegistry()
        {
            _TuneDataRegistry.Clear();
        }

        /// <summary>
        /// Replaces the whole registry, copying each inner dictionary so later edits to the
        /// argument do not reach the cache.
        /// </summary>
        public void RestoreRegistry(Dictionary<string, Dictionary<string, IBaseTuneItemData>> registry)
        {
            ClearRegistry();
            foreach (var kv in registry)
            {
                _TuneDataRegistry.Add(kv.Key,new Dictionary<string, IBaseTuneItemData>(kv.Value));
            }
        }

        /// <summary>
        /// A three-argument call binds to this overload rather than the one with the optional flag;
        /// both forward to New_ with reuse on.
        /// </summary>
        public IBaseTuneItemData New(ICalibrationItem tuneItem, ICalibrationItem fixedItem, string moduleType)
        {
            return  this.New_(tuneItem, fixedItem, moduleType, true);
        }

        public IBaseTuneItemData New(ICalibrationItem tuneItem, ICalibrationItem fixedItem, string moduleType, bool tryReusing = true)
        {
            return New_(tuneItem, fixedItem, moduleType, tryReusing);
        }

        IBaseTuneItemData New_(ICalibrationItem tuneItem, ICalibrationItem fixedItem, string bucket, bool tryReusing)
        {
            // Returns null without touching the cache when tuneItem is null or a non-null
            // fixedItem is not an instance of the tune item's runtime type.
            if (tuneItem == null || (fixedItem != null && !IsTypeMatch(fixedItem, tuneItem.GetType())))
            {
                return null;
            }

            if (tryReusing)
            {
                // A hit is returned as is, even though it was built from earlier item instances
                // with the same Id.
                var reuse = TryLookup(tuneItem.Id, bucket);
                if (reuse != null)
                {
                    return reuse;
                }
            }

            // The fixedItem casts below cannot fail, since the check above left it null or an
            // instance of tuneItem's own type. A type matching no case leaves this null, which is
            // returned and not cached.
            IBaseTuneItemData tuneItemData = null;
            //New View Model Needed
            switch(tuneItem)
            {
                case Scalar sp:
                    tuneItemData = new ScalarData((Scalar)fixedItem, sp);
                    break;

                case StringScalar sscv:
                    tuneItemData = new StringScalarData((StringScalar)fixedItem, sscv);
                    break;

                case Function fc:
                    tuneItemData = new FunctionDataEx((Function)fixedItem, fc);
                    break;

                case Map map:
                    tuneItemData = new MapData((Map)fixedItem, map);
                    break;
            }
            // Runs even when reuse was off, and the indexer in AddToRegistry overwrites, so a
            // fresh object replaces any cached one with the same Id.
            AddToRegistry(tuneItemData, bucket);
            return tuneItemData;
        }

        private IBaseTuneItemData TryLookup(string itemId, string bucket)
        {
            IBaseTuneItemData result = null;
            if( _TuneDataRegistry.TryGetValue(bucket, out var lookup) &&
                !lookup.TryGetValue(itemId, out result))
            {
                result = null;
            }
            return result;
        }

        private void AddToRegistry(IBaseTuneItemData tuneItemData, string bucket)
        {
            if (tuneItemData == null)
            {
                return;
            }

            if (!this._TuneDataRegistry.TryGetValue(bucket, out var lookup))
            {
                this._TuneDataRegistry.Add(bucket, lookup = new Dictionary<string, IBaseTuneItemData>());
            }
            lookup[tuneItemData.Id] = tuneItemData;
        }
    }
}
