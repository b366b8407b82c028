/*
 * Declares a calibration image that has a length, an endianness flag and a unit system. It reads
 * and writes each calibration item kind through paired overloads and can build a Calibration from
 * itself.
 */
using System.Collections.Generic;
using Calibrations.BinaryDiff;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using PowerCal.Model;

namespace Calibrations.Images
{
    public interface ICalibrationImage
    {
        string CalibrationId { get; set; }
        bool IsControllerBigEndian { get; }
        UnitType UnitType { get; } //Defines whether or not units should be metric or "Physical", or English or "Engineering"
        int Length { get; } //Determines current allocated image length

        /// <summary>
        /// Reads return each kind in its own shape: a double, a string, FunctionValues or a
        /// DataTable.
        /// </summary>
        double Read(Scalar scalar);
        string Read(StringScalar scalar);
        FunctionValues Read(Function function);
        System.Data.DataTable Read(Map map);

        void Write(Scalar scalar);
        void Write(StringScalar stringScalar);
        void Write(Function function);
        void Write(Map map);

        /// <summary>
        /// Yields ByteDifference entries, each an address with two optional byte values, from
        /// comparison with another image.
        /// </summary>
        IEnumerable<ByteDifference> FindUnsupportedModifications(ICalibrationImage fixedFile);

        Calibration LoadCalibration();

        bool InvokeUpdates();
        string ModuleType { get; }
        bool IsCry100Image { get; }
        bool UsesCry100Template { get; set; }
        ILinkedPidRepository LinkedPidRepo
        {
            get;
        }
    }
}
