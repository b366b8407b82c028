/*
 * Declares an item's module type, names, description, comment and user note, and the groups it
 * belongs to.
 */
using System.Collections;
using System.Collections.Generic;
using PowerCal.Model;

namespace Calibrations.Interfaces
{
    public interface ISearchableCalItem
    {
        string ModuleType { get; set; }
        string Name { get; set; }
        string AlternateName { get; set; }
        string Description { get; set; }
        string Comment { get; set; }
        string UserNote { get; set; }
        ICollection<CalGroup> Groups { get; }
    }
}
