using System;
using com.Daldezo.Entity.ACC;

namespace com.Daldezo.Service
{
    /// <summary>
    /// The user on whose behalf the managers run; the caller sets it.
    /// </summary>
    public static class SecurityContextHolder
    {
        [ThreadStatic]
        private static User user;

        public static User Get()
        {
            return user;
        }

        public static void Set(User currentUser)
        {
            user = currentUser;
        }
    }
}
