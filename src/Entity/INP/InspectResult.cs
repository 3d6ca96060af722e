using System;

namespace com.Daldezo.Entity.INP
{
    public class InspectResult
    {
        public int Id { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
