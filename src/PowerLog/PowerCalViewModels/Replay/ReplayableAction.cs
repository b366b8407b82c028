/*
 * Base for an action that can be replayed onto a tune item. It remembers the item it came from and
 * the selected cells, and leaves the descriptions and ApplyTo to subclasses.
 */
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;

namespace PowerCalViewModels.Replay
{
    public abstract class ReplayableAction
    {
        public readonly IBaseTuneItemViewModel OriginalReceiver;
        public SelectionInformation RecipientCells;

        public ReplayableAction(IBaseTuneItemViewModel originalReceiver, SelectionInformation selectionToCopyFrom)
        {
            OriginalReceiver = originalReceiver;
            // The stored selection comes from SelectionInformation.Clone rather than being the
            // object the caller passed in.
            RecipientCells = SelectionInformation.Clone(selectionToCopyFrom);
        }
        public abstract string LongDescription { get; }
        public abstract string ShortDescription { get; }
        /// <summary>
        /// Subclasses decide which item types they accept and which cells, taken from
        /// RecipientCells, they change.
        /// </summary>
        public abstract void ApplyTo(IBaseTuneItemViewModel tuneItem);
    }
}
