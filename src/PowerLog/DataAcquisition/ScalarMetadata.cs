namespace DataAcquisition
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines meta data associated with scalar PIDs
    /// </summary>
    public class ScalarMetadata : PidMetadata
    {
        #region C O N S T R U C T O R S

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minimumValue">Minimum valid value</param>
        /// <param name="maximumValue">Maximum valid value</param>
        public ScalarMetadata(double minimumValue, double maximumValue)
        {
            // The range is not checked, so a minimum above the maximum is stored as given. With
            // this constructor PidSourceUnit and PreferredUnitForSystem stay null.
            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minimumValue">Minimum valid value</param>
        /// <param name="maximumValue">Maximum valid value</param>
        /// <param name="pidSourceUnit">Source Unit</param>
        public ScalarMetadata(double minimumValue, double maximumValue , string pidSourceUnit)
        {
            // PreferredUnitForSystem stays null here, so readers must allow for a missing unit
            // map.
            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
            this.PidSourceUnit = pidSourceUnit;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minimumValue">Minimum valid value</param>
        /// <param name="maximumValue">Maximum valid value</param>
        /// <param name="pidSourceUnit">Source Unit</param>
        /// <param name="preferredUnitForSystem">Dictionary of preferred display units for systems</param>
        public ScalarMetadata(double minimumValue, double maximumValue, string pidSourceUnit, Dictionary<string, string> preferredUnitForSystem)
        {
            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
            this.PidSourceUnit = pidSourceUnit;
            // The dictionary is kept by reference, so the caller's later changes show through.
            // Both unit properties are fixed after construction, while the limits stay settable.
            this.PreferredUnitForSystem = preferredUnitForSystem;
        }

        #endregion

        /// <summary>
        /// A scalar PIDs minimum value
        /// </summary>
        public double MinimumValue { get; set; }

        /// <summary>
        /// A scalar PIDs maximum value
        /// </summary>
        public double MaximumValue { get; set; }

        /// <summary>
        /// The units of the source value from the data bus
        /// </summary>
        public string PidSourceUnit { get; private set; }

        /// <summary>
        /// Dictionary of preferred display units for systems. Unit is by an enumerated value, such as English or Metric
        /// </summary>
        public Dictionary<string, string> PreferredUnitForSystem { get; private set; }
    }
}
