/*
 * Chinese format strings for stock-lot errors. The first argument is the handling unit in each,
 * and the later ones add a location or quantities.
 */
namespace com.Daldezo.Resources.INV
{
    /// <summary>
    /// Messages of the stock lots; format strings.
    /// </summary>
    public static class LocationLotDetail
    {
        public const string Errors_HuIsAlreadyInLocation = "条码{0}已经在库位{1}中，不能重复入库。";
        public const string Errors_HuNotInAnyLocation = "条码{0}不在任何库位中，不能出库。";
        public const string Errors_HuNotInSpecifiedLocation = "条码{0}不在库位{1}中，不能出库。";
        /// <summary>
        /// Takes three arguments: the handling unit, its stock quantity and the quantity to ship.
        /// </summary>
        public const string Errors_HuQtyNotEqualShipQty = "条码{0}的库存数量{1}和出库数量{2}不一致。";
        public const string Errors_HuFrozenCantShip = "条码{0}已经冻结，不能出库。";
    }
}
