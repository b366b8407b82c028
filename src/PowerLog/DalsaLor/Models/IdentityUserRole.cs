namespace DalsaLor.Models
{
    public class IdentityUserRole
    {

        #region properties

        public string UserId { get; set; }
        public string RoleId { get; set; }

        #endregion

        #region cTor

        public IdentityUserRole()
        {

        }

        #endregion

        #region methods



        #endregion
    }
}
