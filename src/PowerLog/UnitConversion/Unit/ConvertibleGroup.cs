/*
 * Keeps units in a fixed order and moves cyclically through them, using IsEquivalent to find the
 * current unit. Next and Previous wrap around at the ends. Both throw when the current unit is not
 * a member.
 */
using System.Collections.Generic;
using UnitConversion.Interfaces;

namespace UnitConversion.Unit
{
    public class ConvertibleGroup : IConvertibleGroup
    {
        /// <summary>
        /// The constructor does not set Name, so it stays null unless assigned inside the assembly.
        /// </summary>
        public string Name { get; internal set; }
        public IUnit[] Members { get; set; }

        public ConvertibleGroup(IUnit[] members)
        {
            Members = members;
        }

        public IUnit Next(IUnit current)
        {
            // Scans forward, so when several members are equivalent, the first match decides. With
            // members [a, b, c], Next(b) is c and Next(c) wraps to a.
            for (var i = 0; i < Members.Length; i++)
            {
                if (Members[i].IsEquivalent(current))
                {
                    return i < Members.Length - 1 ? Members[i + 1] : Members[0];
                }
            }

            // This is also reached for an empty Members array. A null current matches no member,
            // and building this message then throws NullReferenceException.
            throw new KeyNotFoundException("Next: " + current.Description + " not part of convertible group!");
        }

        public IUnit Previous(IUnit current)
        {
            // Scans backward, so the last equivalent member decides. With members [a, b, c],
            // Previous(b) is a and Previous(a) wraps to c.
            for (var i = Members.Length - 1; i >= 0; i--)
            {
                if (Members[i].IsEquivalent(current))
                {
                    return i > 0 ? Members[i - 1] : Members[Members.Length - 1];
                }
            }

            throw new KeyNotFoundException("Previous: " + current.Description + " not part of convertible group!");
        }
    }
}
