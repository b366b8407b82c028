/*
 * Loads measurement units straight from the database on every call, with their related rows,
 * through a short-lived context. Unlike the cached loader, it keeps nothing between calls.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SQLite;
using System.Linq;
using UnitConversion.Interfaces;
using UnitConversion.Models;

namespace UnitConversion.DataInteraction
{
    public class UnitDatabase : IUnitConversionLoader
    {
        private SQLiteConnection Database { get; set; }

        public UnitDatabase()
        {
            
        }

        public IEnumerable<MeasurementUnit> LoadMeasurementUnits()
        {
            using (var ctx = UnitConversionContext.ContextFactory())
            {
                // ToList runs the query while the context is still open. Returning the query
                // unexecuted would leave it to run after disposal.
                return ctx.MeasurementUnits.Include("ConvertibleGroup").Include("LinearConversions").Include("PluralUnits").Include("MeasurementSystem").Include("PluralUnitComponents").ToList();
            }
        }
    }
}
