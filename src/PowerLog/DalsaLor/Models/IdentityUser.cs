namespace DalsaLor.Models
{
    public class IdentityUser
    {

        #region properties



        #endregion

        #region cTor

        public IdentityUser()
        {

        }

        #endregion

        #region methods



        #endregion
    }
}
