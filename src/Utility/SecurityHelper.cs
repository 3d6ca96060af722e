using System.Collections.Generic;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Service;

namespace com.Daldezo.Utility
{
    public static class SecurityHelper
    {
        /// <summary>
        /// Whether the current user's permissions hold a party of the order: the PartyFrom or the
        /// PartyTo, for a supplier the PartyFrom only.
        /// </summary>
        public static bool HasPermission(OrderMaster orderMaster, bool isSupplier)
        {
            IList<string> permissions = SecurityContextHolder.Get().Permissions ?? new List<string>();
            return permissions.Contains(orderMaster.PartyFrom) || (!isSupplier && permissions.Contains(orderMaster.PartyTo));
        }
    }
}
