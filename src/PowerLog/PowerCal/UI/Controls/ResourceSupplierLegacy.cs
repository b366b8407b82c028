/*
 * Adds string-based theme access on top of ResourceSupplier. It hides SupportedThemes with a list
 * of names and adds a GetResources overload that parses a name into Theme.
 */
using Infragistics.Windows.Ribbon;
using System.Collections.Generic;
using System.Linq;
using System;

#pragma warning disable CS1591

namespace PowerCal.UI.Controls
{
    public class ResourceSupplierLegacy : ResourceSupplier
    {
        public string[] SupportedThemes => Enum.GetValues(typeof(Theme)).Cast<Theme>().Select(t => t.ToString()).ToArray();

        public ResourceSupplierLegacy()
        {
            ((RibbonStates)1L).ToString();//we need to reference ribbonstates or build fails
        }

        public new IEnumerable<System.Windows.ResourceDictionary> GetResources(string theme)
        {
            // This TryParse overload is case-sensitive and also accepts numeric strings, so "1"
            // gives ExpressionDark. A string it cannot parse throws ArgumentException.
            if (!Enum.TryParse<Theme>(theme, out Theme lTheme)) throw new ArgumentException($"Unsupported theme '{theme}'");
            return GetResources(lTheme);
        }

    }
}
#pragma warning restore CS1591
