/*
 * English format strings for order errors: status checks on order lines and bindings, and checks
 * made when receiving.
 */
namespace com.Daldezo.Resources.ORD
{
    /// <summary>
    /// Message formats: {0} the order number, {1} its status (Errors_ReceiveQtyNotFulfillUnitCount:
    /// {0} the item, {1} the unit count).
    /// </summary>
    public static class OrderMaster
    {
        public const string Errors_StatusErrorWhenDeleteOrderDetail = "Order {0} is in status {1}; its lines cannot be deleted.";
        public const string Errors_StatusErrorWhenUpdateOrderBinding = "Order {0} is in status {1}; its bindings cannot be changed.";
        public const string Errors_StatusErrorWhenAddOrderBinding = "Order {0} is in status {1}; no binding can be added to it.";
        public const string Errors_StatusErrorWhenDeleteOrderBinding = "Order {0} is in status {1}; its bindings cannot be deleted.";
        /// <summary>
        /// This message and the next take no arguments.
        /// </summary>
        public const string Errors_ReceiveDetailIsEmpty = "Nothing to receive.";
        public const string Errors_CannotMixOrderTypeReceive = "Orders of different types cannot be received together.";
        /// <summary>
        /// Its arguments differ from those of the status messages above: {0} is an item, not an
        /// order.
        /// </summary>
        public const string Errors_ReceiveQtyNotFulfillUnitCount = "The quantity received of item {0} is not a multiple of its unit count {1}.";
    }
}
