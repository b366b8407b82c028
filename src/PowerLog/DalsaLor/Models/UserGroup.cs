namespace DalsaLor.Models
{
    public class UserGroup
    {
        public string UserId { get; set; }
        public int GroupId { get; set; }
    }
}
