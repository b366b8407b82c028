namespace DalsaLor.Models
{
    public enum Issuer
    {
        /// <summary>
        /// PowerCal Issuer
        /// </summary>
        PowerCalServer = 0
    }

}
