namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// This class defines all of the permission logic the PowerCal Application
    /// uses for determining legal commands that the user can issue. 
    /// </summary>
    internal class PermissionsCheck
    {
        /// <summary>
        /// This defines all of the ways that a Command is done through the
        /// PowerCal Application. It evaluates the permissions based 
        /// on the Required Permission Mask and the User Provided Permission mask.
        /// A required mask of None means the command is always available.
        /// </summary>
        /// <param name="userPermissions">This is the User's permissions</param>
        /// <param name="requiredPermissions">This is the Required permission for this command.</param>
        internal static bool HasPermission(PowerCalPermissions userPermissions, 
                                           PowerCalPermissions requiredPermissions)
        {
            //checks if the command requires a Default permission, if so it's always usable.
            if ((PowerCalPermissions)requiredPermissions == PowerCalPermissions.None)
                return true;

            // Check if User had Required permission.
            return userPermissions.HasFlag(requiredPermissions);
        }

        /// <summary>
        /// Overload for a raw mask. The value is cast to the enum, so bits with no named member are
        /// kept and can still satisfy a check.
        /// </summary>
        internal static bool HasPermission(uint userPermissions, PowerCalPermissions requiredPermissions)
        {
            //checks if the command requires a Default permission, if so it's always usable.
            if ((PowerCalPermissions)requiredPermissions == PowerCalPermissions.None)
                return true;

            // Check if User had Required permission.
            return ((PowerCalPermissions)userPermissions).HasFlag(requiredPermissions);
        }

        internal static bool HasPermission(uint userPermissions, uint requiredPermissions)
        {
            if (requiredPermissions == 0)
                return true;
          
            // Every required bit must be set, not just one. With required 6 (ViewTplData |
            // EmissionsEdit), a user mask of 2 gives 2 & 6 = 2, which is false; a mask of 7 gives
            // 6, which is true.
            return ((userPermissions & requiredPermissions) == requiredPermissions);
        }

    }
}
