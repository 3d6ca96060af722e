/*
 * Holds only a routing's code, the value that RoutingDetail.Routing names.
 */
namespace com.Daldezo.Entity.PRD
{
    public class RoutingMaster
    {
        public string Code { get; set; }
    }
}
