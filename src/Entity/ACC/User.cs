using System.Collections.Generic;

namespace com.Daldezo.Entity.ACC
{
    public class User
    {
        public int Id { get; set; }
        public string FullName { get; set; }

        // The party codes (regions, suppliers, customers) whose orders the user may operate.
        public IList<string> Permissions;
    }
}
