/*
 * Holds creation and last-update timestamps plus a list of vehicle generations. Its add and remove
 * methods lock on the list and restamp LastUpdated with local time. Equality compares both
 * timestamps and treats the vehicle lists as sets, while the hash uses only the timestamps, so
 * equal values hash alike. Because this is a struct holding a list reference, copies share one
 * list, but each copy keeps its own LastUpdated.
 */
using Newtonsoft.Json;
using PowerCal.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PowerCal.IO
{
    public struct VehicleGenerationMetaData : IEquatable<VehicleGenerationMetaData>
    {
        private readonly DateTimeOffset dateCreated;
        private DateTimeOffset lastUpdated;
        private List<VehicleGeneration> _vehicles;

        [JsonRequired]
        public DateTimeOffset DateCreated => dateCreated;

        [JsonRequired]
        public DateTimeOffset LastUpdated { get => lastUpdated; private set => lastUpdated = value; }

        [JsonRequired]
        public ReadOnlyCollection<VehicleGeneration> Vehicles
        {
            get
            {
                // AsReadOnly wraps the live list, so later additions show through the returned
                // collection.
                lock (_vehicles) { return _vehicles.AsReadOnly(); }
            }
        }

        [JsonConstructor]
        public VehicleGenerationMetaData(DateTimeOffset dateCreated, DateTimeOffset lastUpdated, IEnumerable<VehicleGeneration> vehicles)
        {
            this.dateCreated = dateCreated;
            this.lastUpdated = lastUpdated;
            // A null sequence yields an empty list; otherwise the input is copied.
            _vehicles = vehicles?.ToList() ?? new List<VehicleGeneration>();
        }

        public void AddSupportedVehicle(VehicleGeneration vehicleInfo)
        {
            lock (_vehicles)
            {
                // Duplicates, as judged by VehicleGeneration.Equals, are skipped and leave
                // LastUpdated unchanged.
                if (_vehicles.Contains(vehicleInfo))
                    return;

                _vehicles.Add(vehicleInfo);
                LastUpdated = DateTimeOffset.Now;
            }
        }

        public bool RemoveSupportedVehicle(VehicleGeneration vehicleInfo)
        {
            lock (_vehicles)
            {
                var success = _vehicles.Remove(vehicleInfo);
                LastUpdated = DateTimeOffset.Now;
                return success;
            }
        }

        public bool Equals(VehicleGenerationMetaData other)
        {
            // Except ignores order and repeats, so vehicle lists [A, A, B] and [B, A] compare
            // equal.
            return DateCreated.Equals(other.DateCreated)
                & LastUpdated.Equals(other.LastUpdated)
                & !Vehicles.Except(other.Vehicles).Any()
                & !other.Vehicles.Except(Vehicles).Any();
        }

        public override bool Equals(object obj) => obj is VehicleGenerationMetaData other ? Equals(other) : false;
        public override int GetHashCode() => DateCreated.GetHashCode() ^ LastUpdated.GetHashCode();
        public static bool operator==(VehicleGenerationMetaData left, VehicleGenerationMetaData right) => left.Equals(right);
        public static bool operator!=(VehicleGenerationMetaData left, VehicleGenerationMetaData right) => !(left == right);
    }
}
