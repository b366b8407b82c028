/*
 * Keeps an ordered set of units and steps through it cyclically, matching units by reference
 * identity rather than by equality.
 */
using System.Collections.Generic;
using DataAcquisition.Interfaces;

namespace DataAcquisition.DaqTransformers.Unit
{
    public class ConvertibleGroup : IConvertibleGroup
    {
        public string Name { get; internal set; }
        public IUnit[] Members { get; set; }

        public ConvertibleGroup(IUnit[] members)
        {
            Members = members;
        }

        /// <summary>
        /// With members A, B and C, Next(C) is A and Previous(A) is C. A unit not in Members, or
        /// any unit when Members is empty, raises KeyNotFoundException.
        /// </summary>
        public IUnit Next(IUnit current)
        {
            for (int i = 0; i < Members.Length; i++)
            {
                if (ReferenceEquals(current, Members[i]))
                {
                    if (i >= Members.Length - 1)
                        return Members[0];
                    else
                        return Members[i + 1];
                }
            }

            throw new KeyNotFoundException($"Next: {current.Description} not part of convertible group!");
        }

        public IUnit Previous(IUnit current)
        {
            // Because this search starts from the end, a unit listed twice steps back from its
            // last occurrence, while Next steps forward from its first.
            for (int i = Members.Length - 1; i >= 0; i--)
            {
                if (ReferenceEquals(current, Members[i]))
                {
                    if (i > 0)
                        return Members[i - 1];
                    else
                        return Members[Members.Length-1];
                }
            }

            throw new KeyNotFoundException($"Previous: {current.Description} not part of convertible group!");
        }
    }
}
