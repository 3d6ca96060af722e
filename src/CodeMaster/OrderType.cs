/*
 * Kinds of order a movement refers to, numbered 1 to 11. Zero has no name, so a default OrderType
 * matches no member.
 */
namespace com.Daldezo.CodeMaster
{
    public enum OrderType
    {
        Procurement = 1,
        Transfer = 2,
        Distribution = 3,
        Production = 4,
        SubContract = 5,
        CustomerGoods = 6,
        SubContractTransfer = 7,
        ScheduleLine = 8,
        SubContractIssue = 9,
        Purchase = 10,
        SubContractPurchase = 11
    }
}
