/*
 * Pairs a user id with a permission code, under its own id.
 */
namespace com.Daldezo.Entity.VIEW
{
    public class UserPermissionView
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string PermissionCode { get; set; }
    }
}
