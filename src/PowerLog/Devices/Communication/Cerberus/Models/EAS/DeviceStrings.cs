/*
 * Pairs a default and a user string set, and only the user set can be replaced after construction.
 * Provides a deep copy and a value comparison over both sets.
 */
namespace Devices.Communication.Cerberus.Models.EAS
{
    public class DeviceStrings
    {
        public StringSet DefaultStrings { get; private set; }
        public StringSet UserStrings { get; set; }

        public DeviceStrings(StringSet defaultStrings, StringSet userStrings)
        {
            DefaultStrings = defaultStrings;
            UserStrings = userStrings;
        }

        public DeviceStrings DeepCopy()
        {
            return new DeviceStrings(DefaultStrings.DeepCopy(), UserStrings.DeepCopy());
        }

        /// <summary>
        /// Compares each pair through StringSet.IsEquivalent; strings and both of its sets must be
        /// non-null.
        /// </summary>
        public bool IsEquivalent(DeviceStrings strings)
        {
            return strings.DefaultStrings.IsEquivalent(DefaultStrings) &&
            strings.UserStrings.IsEquivalent(UserStrings);
        }
    }
}
