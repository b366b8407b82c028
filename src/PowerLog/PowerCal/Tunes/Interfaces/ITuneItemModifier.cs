using PowerCal.Model.Enums;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;

namespace PowerCal.Tunes.Interfaces
{
    /// <summary>
    /// A calibration item that can safely apply changes from a calibration data file.
    /// Rather than having a single element type that takes parameters this interface defines
    /// writing elements by one of the underlying primitive storage formats:
    /// Scalar=1
    /// 1D=(n by 1)
    /// 2D=(n by m)
    /// </summary>
    public interface ITuneItemModifier 
    {
        /// <summary>
        /// The id of the contained ICalItem
        /// </summary>
        string CalItemId
        { get; }

        /// <summary>
        /// The display name of the contained ICalItem.
        /// </summary>
        string CalItemDisplayName
        { get; }


        /// <summary>
        /// Describes the most efficient way to save any changes to this item.
        /// </summary>
        ModificationSaveType SaveType
        { get; }

        /// <summary>
        /// Does this tune item support altering the table values at runtime?
        /// </summary>
        bool SupportsModificationTypes
        { get; }

        /// <summary>
        /// Invokes the proper ApplyChange overload based on the runtime type of the calibrationItem ViewModel
        /// </summary>
        /// <param name="calibrationItem"></param>
        void ApplyChange(IBaseTuneItemViewModel calibrationItem);
    }
}
