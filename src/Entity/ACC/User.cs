namespace com.Daldezo.Entity.ACC
{
    public class User
    {
        public int Id { get; set; }
        public string FullName { get; set; }
    }
}
