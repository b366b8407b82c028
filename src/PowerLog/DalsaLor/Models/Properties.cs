namespace DalsaLor.Models
{
    public class Properties
    {
    }

}
