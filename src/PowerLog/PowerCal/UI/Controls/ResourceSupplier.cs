/*
 * Loads theme resource dictionaries from pack URIs and swaps them into the application's merged
 * dictionaries, recording the active theme with change notification. GetResources builds one URI
 * per template, tries every one, and gathers all failures into a single AggregateException.
 * SetTheme clears the merged dictionaries, adds the loaded ones, and on any failure logs a warning
 * and retries with the previous theme.
 */
using Infragistics.Windows.Ribbon;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WindowsCommon.Interfaces;

namespace PowerCal.UI.Controls
{
    public class ResourceSupplier : ObservableObject, IResourceSupplier<ResourceSupplier.Theme>
    {
        public enum Theme
        {
            Default = 0,
            ExpressionDark = 1,
        }

        private Theme _currentTheme;

        public Theme CurrentTheme
        {
            get { return _currentTheme; }
            // SetProperty raises PropertyChanged only when the value actually changes. The field
            // starts as Default (0).
            private set { SetProperty(ref _currentTheme, value); }
        }

        /// <summary>
        /// A new array is built on each access.
        /// </summary>
        public Theme[] SupportedThemes => Enum.GetValues(typeof(Theme)).Cast<Theme>().ToArray();

        /// <summary>
        /// {0} becomes the theme name; for example ExpressionDark gives
        /// .../Themes/ExpressionDark/ExpressionDark.xaml. The third entry has no placeholder and is
        /// loaded for every theme.
        /// </summary>
        protected readonly string[] xamlFiles = new string[]
        {
            "pack://application:,,,/PowerLog;component/Themes/{0}/{0}.xaml",
            "pack://application:,,,/PowerLog;component/Themes/{0}/Vars.xaml",
            "pack://application:,,,/PowerLog;component/Themes/ControlBehaviors.xaml"
        };

        public ResourceSupplier()
        {
            ((RibbonStates)1L).ToString();//we need to reference ribbonstates or build fails
        }

        public IEnumerable<ResourceDictionary> GetResources(Theme theme)
        {
            var lDictionaries = new List<ResourceDictionary>();
            var lErrors = new List<Tuple<string, Exception>>();
            // Loading continues after a failure so the exception reports every file that failed,
            // not just the first.
            foreach (string lXamlFile in xamlFiles)
            {
                string lPath = string.Format(lXamlFile, theme.ToString());
                ResourceDictionary lDictionary = null;
                try
                {
                    // Setting Source loads the dictionary, so a missing or invalid file throws
                    // here.
                    lDictionary = new ResourceDictionary { Source = new Uri(lPath) };
                    lDictionaries.Add(lDictionary);
                }
                catch (Exception ex)
                {
                    lErrors.Add(Tuple.Create(lPath, ex));
                }
            }
            if (lErrors.Any())
            {
                throw new AggregateException("Loading theme failed (" + string.Join(", ", lErrors.Select(ff => ff.Item1)) + ")! See inner exceptions!", lErrors.Select(ff => ff.Item2));
            }
            return lDictionaries;
        }

        /// <summary>
        /// The merged dictionaries are cleared before loading, so a failed load leaves them empty
        /// until the fallback succeeds. If the previous theme equals the requested one, or also
        /// fails, no further retry happens and they stay empty.
        /// </summary>
        public void SetTheme(Theme theme)
        {
            Theme lPreviousTheme = CurrentTheme;
            try
            {
                Application.Current.Resources.MergedDictionaries.Clear();
                foreach (ResourceDictionary lDictionary in GetResources(theme))
                {
                    Application.Current.Resources.MergedDictionaries.Add(lDictionary);
                }
                // Reached only after every dictionary was added, so a failed load leaves
                // CurrentTheme unchanged.
                CurrentTheme = theme;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to load theme, attempting to fallback to previous.");
                if (theme != lPreviousTheme)
                {
                    SetTheme(lPreviousTheme);
                }
            }
        }
    }
}
