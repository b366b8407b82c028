/*
 * Compares the mixed contents of the parameter tree for custom sorting. Folders are compared
 * first: a folder named by the SCALARS or ALL_SCALARS resource string comes first, and other
 * folders compare by GroupName using culture-sensitive String.Compare. Tune items compare by their
 * calibration item's Name, and PID items compare by Name ordinally, ignoring case. Each rule
 * depends on the kind of the left-hand object; pairs that match none of these kinds compare as
 * equal.
 */
using System;
using System.Collections;
using PowerCal.UI.Properties;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Controls
{
    internal class ParamTreeComparer : IComparer
    {
        public int Compare(object left, object right)
        {
            if (left is AssetTreeItemViewModel tree)
            {
                // A scalars folder on the left gives -1 even when the right-hand folder is also a
                // scalars folder.
                if (tree.GroupName == Resources.SCALARS || tree.GroupName == Resources.ALL_SCALARS)
                {
                    return -1;
                }
                else if (right is AssetTreeItemViewModel otherTree)
                {
                    if (otherTree.GroupName == Resources.SCALARS || otherTree.GroupName == Resources.ALL_SCALARS)
                    {
                        return 1;
                    }

                    return String.Compare(tree.GroupName, otherTree.GroupName);
                }
                else
                {
                    // A folder on the left sorts before any right-hand item that is not a folder.
                    return -1;
                }
            }
            else if (left is IBaseTuneItemViewModel baseItem)
            {
                if (right is IBaseTuneItemViewModel otherBaseItem)
                {
                    return String.Compare(baseItem.TunableCalItem.Name, otherBaseItem.TunableCalItem.Name);
                }
                else
                {
                    // Against any right-hand object that is not a tune item, folders included, the
                    // tune item sorts after it.
                    return 1;
                }
            }
            else if (left is IBasePidItemViewModel pidItem)
            {
                if (right is IBasePidItemViewModel otherPidItem)
                {
                    return String.Compare(pidItem.Name, otherPidItem.Name, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    // Only the sign matters to IComparer users, so 2 acts like 1: the PID item
                    // sorts after the right-hand object.
                    return 2;
                }
            }

            // A left-hand object of none of these kinds compares as equal to anything.
            return 0;
        }
    }
}
