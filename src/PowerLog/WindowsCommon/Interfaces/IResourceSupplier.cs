/*
 * Contract for a theme resource source: it reports the current and supported themes, gives a
 * theme's dictionaries and switches themes.
 */
using System.Collections.Generic;
using System.Windows;
namespace WindowsCommon.Interfaces
{
    public interface IResourceSupplier<T>
    {
        T CurrentTheme { get; }

        T[] SupportedThemes { get; }

        IEnumerable<ResourceDictionary> GetResources(T theme);

        void SetTheme(T theme);
    }
}
