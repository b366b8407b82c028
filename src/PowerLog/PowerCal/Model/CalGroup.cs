using System;
using System.Collections.Generic;

namespace PowerCal.Model
{
	[Serializable]
	public class CalGroup
	{
		public CalGroup()
		{
			Parent = null;
			Child = null;
		}

		public CalGroup
		Parent { get; set; }

		public string
		Name { get; set; }

		public CalGroup
		Child { get; set; }

		#region members

		public override string ToString()
				=> Name;

		
		public CalGroup
		AppendSubGroup(string psName)
		{
			if (string.IsNullOrWhiteSpace(psName))
			{
				throw new ArgumentException(PowerCal.Model.Properties.Resources.NULL_OR_EMPTY_STRING);
			}
			// A new group always goes under the deepest child, so each group keeps one chain
			// rather than several siblings.
			var loLastSubGroup = this;
			while (loLastSubGroup.Child != null)
				loLastSubGroup = loLastSubGroup.Child;
			loLastSubGroup.Child = new CalGroup() { Parent = loLastSubGroup, Name = psName };
			return loLastSubGroup;
		}

		public IEnumerable<CalGroup>
		PathToRoot()
		{
			CalGroup[] lgoHierarchyPath = null;
			var liIndex = 1;

			// get count of hierarchies:
			var loParent = Parent;
			// Counts this group plus its ancestors. A chain of more than 64 groups, or a Parent
			// loop, throws here instead of looping forever.
			while (loParent != null)
			{
				liIndex++;
				loParent = loParent.Parent;
				if (liIndex > CalGroup.MAX_SUBGROUPS)
				{
					throw new IndexOutOfRangeException(PowerCal.Model.Properties.Resources.TOO_MANY_CHILDREN);
				}
			}
			lgoHierarchyPath = new CalGroup[liIndex];
			liIndex = 0;

			/// fill result
			var loCurrentItem = this;
			/// go up until root parent is reached - until the root parent is located, this could break to rountined system behaviour
			/// so set a limit to 64 at MAX
			/// do up-while to have at least 1 iteration
			do
			{
				// The result runs from this group up to the root, e.g. this, parent, grandparent
				// for three levels. The do-while means it is never empty.
				lgoHierarchyPath[liIndex++] = loCurrentItem;
				loCurrentItem = loCurrentItem.Parent;
			} while ((loCurrentItem != null) && (liIndex < lgoHierarchyPath.Length) && liIndex < CalGroup.MAX_SUBGROUPS);

			return lgoHierarchyPath;
		}
		#endregion

		#region members

		/// <summary>
		/// The self imposed maximum level of sub groups
		/// </summary>
		public static readonly int MAX_SUBGROUPS = 64;
		
		#endregion
	}
}
