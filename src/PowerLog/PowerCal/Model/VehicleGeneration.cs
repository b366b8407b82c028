using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PowerCal.Model
{
    /// <summary>
    /// Represents a generation of a vehicle
    /// </summary>
    public struct VehicleGeneration : IEquatable<VehicleGeneration>
    {
        private readonly decimal minYear;
        private readonly decimal? maxYear;
        private readonly string make;
        private readonly string model;
        private readonly string engine;

        private List<string> _controllers;

        /// <summary>
        /// The first year in which this generation vehicle was made
        /// </summary>
        public decimal MinYear => minYear;

        /// <summary>
        /// The final year in which this generation vehicle was made
        /// </summary>
        public decimal? MaxYear => maxYear;

        /// <summary>
        /// The make of the vehicle (i.e. Ford F-150, Chevrolet Corvette)
        /// </summary>
        public string Make => make;

        /// <summary>
        /// The model of the vehicle, if applicable
        /// </summary>
        public string Model => model;

        /// <summary>
        /// The engine name of the vehicle, if applicable
        /// </summary>
        public string Engine => engine;

        /// <summary>
        /// The controllers supported by the vehicle generation
        /// </summary>
        public ReadOnlyCollection<string> Controllers => _controllers.AsReadOnly();

        /// <summary>
        /// True if this generation has range
        /// </summary>
        [JsonIgnore]
        public bool IsGenerational => MaxYear != null && !MinYear.Equals(MaxYear);

        /// <param name="controllers">Controllers supported by vehicle, by name</param>
        [JsonConstructor]
        public VehicleGeneration(decimal minYear, decimal? maxYear, string make, string model, string engine, IEnumerable<string> controllers = null)
        {
            if (string.IsNullOrWhiteSpace(make))
                throw new ArgumentException($"'{nameof(make)}' cannot be null or whitespace.", nameof(make));

            this.minYear = minYear;
            this.maxYear = maxYear;
            this.make = make;
            this.model = model;
            this.engine = engine;
            this._controllers = controllers?.ToList() ?? new List<string>();
        }

        public bool Equals(VehicleGeneration other)
        {
            return MinYear.Equals(other.MinYear)
                & (MaxYear?.Equals(other.MaxYear) ?? other.MaxYear == null)
                & (Make?.Equals(other.Make) ?? other.Make == null)
                & (Model?.Equals(other.Model) ?? other.Model == null)
                & (Engine?.Equals(other.Engine) ?? other.Engine == null)
                & (Controllers == null ? other.Controllers == null : !Controllers.Except(other.Controllers).Any() && !other.Controllers.Except(Controllers).Any());
        }

        public override bool Equals(object obj) => obj is VehicleGeneration other ? Equals(other) : false;
        public override int GetHashCode() => (MinYear.GetHashCode() ^ MaxYear?.GetHashCode()) ?? Make?.GetHashCode() ?? Model?.GetHashCode() ?? Engine?.GetHashCode() ?? Controllers?.GetHashCode() ?? 0;
        public static bool operator==(VehicleGeneration left, VehicleGeneration right) => left.Equals(right);
        public static bool operator!=(VehicleGeneration left, VehicleGeneration right) => !(left == right);
    }
}
