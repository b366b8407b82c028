/*
 * Keeps a vehicle's tunes, allowing at most one tune per module type, with case ignored in the
 * comparison; adding a tune with a module type that is already present throws TuneException.
 */
using Calibrations.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calibrations
{
    public class Vehicle
    {
        #region Properties

        public IEnumerable<Tune> Tunes { get { return _Tunes; } }

        #endregion Properties

        #region Constructors

        public Vehicle()
        {
            _Tunes = new List<Tune>();
        }

        /// <summary>
        /// Copies the list but shares the Tune objects, so later adds or removes on either vehicle
        /// do not affect the other.
        /// </summary>
        public Vehicle(Vehicle other)
        {
            _Tunes = other.Tunes.ToList();
        }

        #endregion Constructors

        #region Methods

        public void AddTune(Tune tune)
        {
            // Example: with a tune of module type "ECM" present, adding one with "ecm" throws; two
            // tunes whose ModuleType is null also match, and the message then uses the UNKNOWN
            // text.
            if (Tunes.Any(t => string.Equals(t.ModuleType, tune.ModuleType, StringComparison.OrdinalIgnoreCase)))
                throw new TuneException(string.Format(Properties.Resources.DUPLICATE_CONTROLLER_TYPE_ERROR, tune.ModuleType ?? Properties.Resources.UNKNOWN));
            _Tunes.Add(tune);
        }

        public void RemoveTune(Tune tune)
        {
            // Removes the first matching entry found by List equality; a tune that is not present
            // is ignored.
            _Tunes.Remove(tune);
        }

        #endregion Methods

        #region Fields

        private List<Tune> _Tunes;

        #endregion Fields
    }
}
