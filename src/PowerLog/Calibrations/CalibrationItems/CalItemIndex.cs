/*
 * Builds a read-only lookup from each item ID to a pair: the tuned calibration's item and the item
 * with the same ID in the fixed calibration.
 */
using System;
using System.Collections.Generic;

namespace Calibrations.CalibrationItems
{
    // A convenient lookup for calibration items given ID
    public class CalItemIndex
    {
        public IReadOnlyDictionary<string, Tuple<BaseCalItem, BaseCalItem>> ItemsById { get; }

        /// <summary>
        /// Used only to name both clashing items in the duplicate-ID error message.
        /// </summary>
        private Func<BaseCalItem, string> named =
            (BaseCalItem i) => $"{i.Id}, aka {i.Name}, aka {i.AlternateName}";

        public CalItemIndex(Calibration tune, Calibration fixedTune)
        {
            ItemsById = Populate(tune, fixedTune);
        }

        private IReadOnlyDictionary<string, Tuple<BaseCalItem, BaseCalItem>> Populate(
            Calibration tune, Calibration fixedTune)
        {
            var mangledNames = new Dictionary<string, Tuple<BaseCalItem, BaseCalItem>>();
            foreach (var item in tune.CalibrationItems)
            {
                if (mangledNames.TryGetValue(item.Id, out Tuple<BaseCalItem, BaseCalItem> value))
                {
                    // A repeated ID in the tuned calibration throws at once and names both items.
                    throw new ArgumentException("DUPLICATE item IDs: " + named(item) + "; and, " + named(value.Item1));
                }
                mangledNames.Add(item.Id, Tuple.Create(item, (BaseCalItem) null));
            }
            // Fixed items whose IDs are not in the tuned calibration are ignored. Tuned items with
            // no fixed match keep null as Item2, and a repeated fixed ID overwrites the earlier
            // match.
            foreach (var item in fixedTune.CalibrationItems)
            {
                if (mangledNames.TryGetValue(item.Id, out Tuple<BaseCalItem, BaseCalItem> value))
                {
                    mangledNames[item.Id] = Tuple.Create(value.Item1, item);
                }
            }
            return mangledNames;
        }
    }
}
