/*
 * Holds a calibration's descriptive metadata, its items keyed by Id, its load errors and its PID
 * and function-group lists, and saves and restores them through ISerializable. Items live in one
 * dictionary, and CalibrationItems exposes its values. The add, set, remove and find methods all
 * key on each item's Id. GetObjectData writes named entries that the protected constructor reads
 * back by the same names, so the two must change together.
 */
using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using DataLogging.Common.Models.Pids;
using Newtonsoft.Json;
using PowerCal.Model;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Calibrations
{
    public class Calibration : ISerializable
    {
        /// <summary>
        /// Each constructor assigns this once. SetLoadErrors then refills it instead of replacing
        /// it, so a list taken from LoadErrors keeps showing later changes.
        /// </summary>
        private List<CalibrationItemException> _loadErrors;

        public virtual string Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public string TemplateName { get; set; }

        public string TemplatePath { get; set; }

        public string TemplateVersion { get; set; }

        public string ModuleType { get; set; }

        public bool IsControllerBigEndian { get; set; }

        /// <summary>
        /// Left out of JSON because it holds the same items as CalibrationItemsDict, only without
        /// their keys.
        /// </summary>
        [JsonIgnore]
        public virtual IReadOnlyCollection<BaseCalItem> CalibrationItems => (IReadOnlyCollection<BaseCalItem>)CalibrationItemsDict.Values;

        /// <summary>
        /// Keyed by each item's Id, and every mutator below relies on that key.
        /// </summary>
        public virtual IDictionary<string, BaseCalItem> CalibrationItemsDict { get; set; }

        public IList<CalibrationItemException> LoadErrors => _loadErrors;

        public List<DmrPid> DmrPids { get; set; }

        public List<A2lFunctionGroup> A2lFunctionGroups { get; set; }

        /// <summary>
        /// A new calibration starts with an empty item dictionary and an empty error list, so the
        /// add and set methods can be called at once.
        /// </summary>
        public Calibration()
        {
            CalibrationItemsDict = new Dictionary<string, BaseCalItem>();
            _loadErrors = new List<CalibrationItemException>();
        }

        /// <summary>
        /// The runtime formatter calls this, and each string key must match one written in
        /// GetObjectData.
        /// </summary>
        protected Calibration(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            Name = info.GetString("Name");
            Description = info.GetString("Description");
            TemplateName = info.GetString("TemplateName");
            TemplatePath = info.GetString("TemplatePath");
            TemplateVersion = info.GetString("TemplateVersion");
            ModuleType = info.GetString("ModuleType");
            IsControllerBigEndian = info.GetBoolean("IsControllerBigEndian");
            // Going through SetCalibrationItems rebuilds the dictionary keyed by Id, so duplicate
            // Ids in the stored list make ToDictionary throw.
            SetCalibrationItems((List<BaseCalItem>)info.GetValue("CalibrationItems", typeof(List<BaseCalItem>)));
            _loadErrors = (List<CalibrationItemException>)info.GetValue("LoadErrors", typeof(List<CalibrationItemException>));
            DmrPids = (List<DmrPid>)info.GetValue("DmrPids", typeof(List<DmrPid>));
            A2lFunctionGroups = (List<A2lFunctionGroup>)info.GetValue("A2lFunctionGroups", typeof(List<A2lFunctionGroup>));
        }

        public void SetLoadErrors(IEnumerable<CalibrationItemException> pErrors)
        {
            // Clearing first means the errors are replaced, not appended, and an empty sequence
            // leaves no errors.
            _loadErrors.Clear();
            _loadErrors.AddRange(pErrors);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", Id);
            info.AddValue("Name", Name);
            info.AddValue("Description", Description);
            info.AddValue("TemplateName", TemplateName);
            info.AddValue("TemplatePath", TemplatePath);
            info.AddValue("TemplateVersion", TemplateVersion);
            info.AddValue("ModuleType", ModuleType);
            info.AddValue("CalibrationItems", CalibrationItems);
            info.AddValue("LoadErrors", LoadErrors);
            info.AddValue("IsControllerBigEndian", IsControllerBigEndian);
            info.AddValue("DmrPids", DmrPids);
            info.AddValue("A2lFunctionGroups", A2lFunctionGroups);
        }

        public void AddCalibrationItem(BaseCalItem val)
        {
            // The indexer overwrites, so adding a second item with an existing Id replaces the
            // first instead of throwing.
            CalibrationItemsDict[val.Id] = val;
        }

        public void AddCalibrationItems(ICollection<BaseCalItem> list)
        {
            foreach (BaseCalItem item in list)
                AddCalibrationItem(item);
        }

        public void SetCalibrationItems(IReadOnlyCollection<BaseCalItem> list)
        {
            // Replaces the whole dictionary instead of merging. Unlike AddCalibrationItem, a
            // duplicate Id in the list makes ToDictionary throw an ArgumentException.
            CalibrationItemsDict = list.ToDictionary(x => x.Id);
        }

        public void RemoveCalibrationItem(BaseCalItem item)
        {
            // An Id that is not present is ignored, because Remove just returns false.
            CalibrationItemsDict.Remove(item.Id);
        }

        public ICalibrationItem FindCalibrationItem(string itemId)
        {
            // On a missing Id, TryGetValue leaves res at its default, so the method returns null
            // instead of throwing.
            CalibrationItemsDict.TryGetValue(itemId, out var res);
            return res;
        }
    }
}
