/*
 * Loads every unit-conversion table from the SQLite database once, in the constructor, and keeps
 * each table as an in-memory list. After that, reads never touch the database. The constructor
 * opens a context from UnitConversionContext.ContextFactory and disposes it when loading ends.
 * LoadMeasurementUnits serves the units from the cached list.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using UnitConversion.Interfaces;
using UnitConversion.Models;

namespace UnitConversion.DataInteraction
{
    [IOCBinder(typeof(IUnitConversionLoader))]
    public class CachedUnitConversionDataContext : IUnitConversionContext, IUnitConversionLoader
    {
        public IEnumerable<ConvertibleGroup> ConvertibleGroups { get; set; }
        public IEnumerable<LinearConversion> LinearConversions { get; set; }
        public IEnumerable<MeasurementSystem> MeasurementSystems { get; set; }
        public IEnumerable<MeasurementUnit> MeasurementUnits { get; set; }
        public IEnumerable<PluralUnit> PluralUnits { get; set; }
        public IEnumerable<PluralUnitComponent> PluralUnitCompnents { get; set; }

        public CachedUnitConversionDataContext()
        {
            using (var ctx = UnitConversionContext.ContextFactory())
            {
                ConvertibleGroups = ctx.ConvertibleGroups.ToList();
                LinearConversions = ctx.LinearConversions.ToList();
                MeasurementSystems = ctx.MeasurementSystems.ToList();
                // Include loads the group, conversions, plural units, system and components in
                // this same query. The navigation properties are therefore filled before the using
                // block disposes the context.
                MeasurementUnits = ctx.MeasurementUnits.Include("ConvertibleGroup").Include("LinearConversions").Include("PluralUnits").Include("MeasurementSystem").Include("PluralUnitComponents").ToList();
                PluralUnits = ctx.PluralUnits.ToList();
                PluralUnitCompnents = ctx.PluralUnitComponents.ToList();
            }
        }

        public IEnumerable<MeasurementUnit> LoadMeasurementUnits()
        {
            // ToList gives each caller a new list, so adding to or removing from it leaves the
            // cache unchanged. The MeasurementUnit objects inside are the same shared instances.
            return MeasurementUnits.ToList();
        }
    }
}
