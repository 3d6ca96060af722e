namespace com.Daldezo.Resources.PRD
{
    /// <summary>
    /// Message formats: {0} the routing.
    /// </summary>
    public static class Routing
    {
        public const string Errors_RoutingDetailNotFound = "Routing {0} has no operations in effect.";
    }
}
