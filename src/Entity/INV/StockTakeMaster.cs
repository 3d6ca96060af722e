/*
 * Header of a stock take, keyed by StNo, with its type.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class StockTakeMaster
    {
        public string StNo { get; set; }
        public StockTakeType Type { get; set; }
    }
}
