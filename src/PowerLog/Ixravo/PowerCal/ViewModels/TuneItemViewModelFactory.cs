/*
 * Builds tune-item view models from calibration items and keeps the ones it builds in a registry
 * grouped by bucket (the item's module type) and keyed by item id. Each request picks a view-model
 * kind by the runtime type of the tune item and gets its data from a shared tune-item data
 * factory. The request then passes the new view model through any middleware registered for that
 * item type, and registers whatever the middleware chain leaves. A request can return an existing
 * registry entry instead of building one. Callers use the single Instance, so the registry and the
 * middleware lists are shared by all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Factory;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces.Factory;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;

namespace Ixravo.PowerCal.ViewModels
{
    public class TuneItemViewModelFactory : ITuneItemViewModelFactory, ITuneItemViewModelFactoryMiddleware
    {
        /// <summary>
        /// Returns a copy of both the outer and the inner dictionaries, so callers can read or edit
        /// the result without touching the live registry.
        /// </summary>
        public Dictionary<string, Dictionary<string, IBaseTuneItemViewModel>> TuneViewModelRegistry { get => _TuneViewModelRegistry.ToDictionary(kv => kv.Key, kv => new Dictionary<string, IBaseTuneItemViewModel>(kv.Value)); }

        private bool IsTypeMatch(object inst, Type matchType)
        {
            // A null type accepts any instance.
            if (matchType == null)
            {
                return true;
            }

            return matchType.IsInstanceOfType(inst);
        }

        private Dictionary<string, Dictionary<string, IBaseTuneItemViewModel>> _TuneViewModelRegistry = new Dictionary<string, Dictionary<string, IBaseTuneItemViewModel>>();

        public const string GlobalBucket = "global";
        public static TuneItemViewModelFactory Instance
        {
            get
            {
                // Creates the single instance on first access and returns the same one afterwards.
                return _Instance
                        ?? (_Instance = new TuneItemViewModelFactory());
            }
        }

        private TuneItemViewModelFactory()
        {
        }

        public void ClearRegistry()
        {
            _TuneViewModelRegistry.Clear();

            // Clears the data factory's registry as well, so view models and their data are
            // cleared together.
            TuneItemDataFactory.ClearRegistry();
        }

        public void RestoreRegistry(Dictionary<string, Dictionary<string, IBaseTuneItemViewModel>> registry)
        {
            // The registry is cleared before the copy, so the result holds exactly the given
            // buckets; each inner dictionary is copied rather than shared with the caller.
            ClearRegistry();

            foreach (var item in registry)
            {
                _TuneViewModelRegistry.Add(item.Key, new Dictionary<string, IBaseTuneItemViewModel>(item.Value));
            }
        }

        /// <summary>
        /// New tune item view model in the tune item's module bucket.
        /// <br/>The fixed item is only used when it is of the tune item's type.
        /// </summary>
        public IBaseTuneItemViewModel New(ICalibrationItem tuneItem, ICalibrationItem fixedItem = null, bool isHeatMapEnabled = true, bool tryReusing = false)
        {
            if (tuneItem == null)
            {
                return null;
            }
            // A tune item whose ModuleType is null is placed in the global bucket.
            var lModuleType = tuneItem?.ModuleType ?? GlobalBucket;
            // The fixed item is kept only if it is an instance of the tune item's runtime type;
            // otherwise the view model is built with no fixed item.
            var lFixedItem = fixedItem != null && IsTypeMatch(fixedItem, tuneItem.GetType()) ? fixedItem : null;
            return New_(tuneItem, lFixedItem, lModuleType, tryReusing, isHeatMapEnabled);
        }

        /// <summary>
        /// New tune item view model with customized module type, isHeatMapEnabled, tryReusing.
        /// </summary>
        public IBaseTuneItemViewModel New(ICalibrationItem lItemTune, ICalibrationItem lItemFixed, string lModuleType, bool isHeatMapEnabled = true, bool tryReusing = false)
        {
            return New_(lItemTune, lItemFixed, lModuleType, tryReusing, isHeatMapEnabled);
        }

        /// <summary>
        /// New view model from an existing map or function view model; other view models give null.
        /// </summary>
        public IBaseTuneItemViewModel New(IBaseTuneItemViewModel viewModel)
        {
            IBaseTuneItemViewModel result = null;
            if (viewModel is MapTuneItemViewModel mapTuneViewModel)
            {
                // Rebuilds from the source's tune item, fixed item and heat-map flag with reuse
                // turned off, so a new view model is always made and it replaces the source's
                // entry in the registry.
                result = New_(mapTuneViewModel.TunableCalItem, mapTuneViewModel.FixedCalItem, mapTuneViewModel.TunableCalItem.ModuleType, false, mapTuneViewModel.IsHeatMapEnabled);
            }
            else if (viewModel is FunctionTuneItemViewModelEx functionTuneItemViewModelEx)
            {
                result = New_(functionTuneItemViewModelEx.TunableCalItem, functionTuneItemViewModelEx.FixedCalItem, functionTuneItemViewModelEx.TunableCalItem.ModuleType, false, functionTuneItemViewModelEx.IsHeatMapEnabled);
            }

            return result;
        }

        private IBaseTuneItemViewModel New_(ICalibrationItem lItemTune, ICalibrationItem lItemFixed, string lBucket, bool tryReusing, bool isHeatMapEnabled)
        {
            if (lItemTune == null)
            {
                return null;
            }

            // With reuse turned on, an entry already registered under the same item id in the same
            // bucket is returned as it is, without running middleware again.
            if (tryReusing)
            {
                var existingViewModel = TryLookup(lItemTune.Id, lBucket);
                if (existingViewModel != null)
                {
                    return existingViewModel;
                }
            }

            IBaseTuneItemViewModel working = null;

            // Only Scalar, StringScalar, Function and Map are handled; for any other type, or when
            // the data factory returns null, the result is null and nothing is registered.
            switch (lItemTune)
            {
                case Scalar tuneScalar:
                    var data = (ScalarData)TuneItemDataFactory.New(tuneScalar, (Scalar)lItemFixed, lBucket);
                    if (data != null)
                    {
                        working = new ScalarTuneItemViewModel(data) { IsVisible = true };
                    }
                    break;

                case StringScalar tuneScalar:
                    var pData = (StringScalarData)TuneItemDataFactory.New(tuneScalar, (StringScalar)lItemFixed, lBucket);
                    if (pData != null)
                    {
                        working = new StringScalarTuneItemViewModel(pData) { IsVisible = true };
                    }
                    break;

                case Function tuneItem:
                    working = CreateFunctionTuneItemViewModel(tuneItem, (Function)lItemFixed, lBucket, isHeatMapEnabled);
                    break;

                case Map tuneItem:
                    // The column and row normalizers are built as function view models before the
                    // map's data, with the fixed map's normalizers when a fixed map is given. They
                    // are not added to the registry, and they get the same heat-map flag as the
                    // map.
                    var mapColumnNormalizer = CreateFunctionTuneItemViewModel(tuneItem?.ColumnNormalizer, ((Map)lItemFixed)?.ColumnNormalizer, lBucket, isHeatMapEnabled);
                    var mapRowNormalizer = CreateFunctionTuneItemViewModel(tuneItem?.RowNormalizer, ((Map)lItemFixed)?.RowNormalizer, lBucket, isHeatMapEnabled);

                    var mapData = (MapData)TuneItemDataFactory.New(tuneItem, lItemFixed, lBucket);
                    if (mapData != null)
                    {
                        //pw-6: BugFix - Set heat map enable flag
                        working = new MapTuneItemViewModel(mapData, mapColumnNormalizer, mapRowNormalizer) { IsVisible = true, IsHeatMapEnabled = isHeatMapEnabled };
                    }
                    break;
            }

            if (working != null)
            {
                // Middleware may replace the view model, so the registry stores the view model
                // returned by the chain rather than the one built above.
                working = RunMiddleware(working, lItemTune, lItemFixed);

                AddToRegistry(working, lBucket);
            }

            return working;
        }

        private IBaseTuneItemViewModel RunMiddleware(IBaseTuneItemViewModel working, ICalibrationItem lItemTune, ICalibrationItem lItemFixed)
        {
            // Middleware is looked up by the tune item's exact runtime type, since the dictionary
            // key is a Type; middleware added for a base type does not apply.
            if (Middleware.TryGetValue(lItemTune.GetType(), out var mws))
            {
                NextMiddlewareDelegate current = request => { };
                // Wraps the chain from the last middleware to the first, so the first one added
                // runs outermost. For a list [A, B], calling current runs A with a next delegate
                // that runs B, whose own next is the empty delegate at the end.
                for (var i = mws.Count - 1; i >= 0; i--)
                {
                    var mw       = mws[i];
                    // The previous delegate is copied into a local before current is reassigned;
                    // capturing current itself would make each delegate call itself.
                    var nextDelegate = current;
                    current = request =>
                              {
                                  mw.Invoke(nextDelegate, request);
                              };
                }

                var requestData = new NewTuneItemViewModelRequest
                                  {
                                      TuneItem   = lItemTune,
                                      FixedItem  = lItemFixed,
                                      ViewModel = working,
                                  };

                // A middleware that does not call its next delegate stops the ones after it from
                // running.
                current(requestData);

                // Returns the view model as the chain left it in the request, which may differ
                // from the one passed in.
                return requestData.ViewModel;
            }

            return working;
        }

        private FunctionTuneItemViewModelEx CreateFunctionTuneItemViewModel(Function pTuneItem, Function pFixedItem, string pBucket, bool isHeatMapEnabled = true)
        {
            FunctionTuneItemViewModelEx result = null;

            var pData = (FunctionDataEx)TuneItemDataFactory.New(pTuneItem, pFixedItem, pBucket);
            if (pData != null)
            {
                result = new FunctionTuneItemViewModelEx(pData)
                         {
                             IsHeatMapEnabled = isHeatMapEnabled,
                             IsVisible = true
                         };
            }

            return result;
        }

        /// <summary>
        /// Returns null when either the bucket or the item id is not registered.
        /// </summary>
        private IBaseTuneItemViewModel TryLookup(string itemId, string bucket)
        {
            IBaseTuneItemViewModel result = null;

            if (_TuneViewModelRegistry.TryGetValue(bucket, out var bucketView))
            {
                if (!bucketView.TryGetValue(itemId, out result))
                {
                    result = null;
                }
            }

            return result;
        }

        private void AddToRegistry(IBaseTuneItemViewModel viewModel, string bucket)
        {
            if (viewModel == null)
            {
                return;
            }

            if (!_TuneViewModelRegistry.TryGetValue(bucket, out var bucketView))
            {
                _TuneViewModelRegistry.Add(bucket, bucketView = new Dictionary<string, IBaseTuneItemViewModel>());
            }
            // The entry is keyed by the tunable item's id, so a second view model for the same id
            // in the same bucket replaces the first.
            bucketView[viewModel.TunableCalItem.Id] = viewModel;
        }

        /// <summary>
        /// Adds the same middleware instance to the list for each given type; adding it twice for
        /// one type makes it run twice.
        /// </summary>
        public void Add(IViewModelMiddleware middleware, Type[] applicableTuneItemTypes)
        {
            foreach (var type in applicableTuneItemTypes)
            {
                if (!Middleware.TryGetValue(type, out var middlewares))
                {
                    middlewares = new List<IViewModelMiddleware>();
                    Middleware.Add(type, middlewares);
                }
                middlewares.Add(middleware);
            }
        }

        private static TuneItemViewModelFactory _Instance = null;

        private static readonly ITuneItemDataFactory TuneItemDataFactory = new PowerCal.ViewModels.Factory.TuneItemDataFactory();

        private Dictionary<Type, List<IViewModelMiddleware>> Middleware = new Dictionary<Type, List<IViewModelMiddleware>>();
    }
}
