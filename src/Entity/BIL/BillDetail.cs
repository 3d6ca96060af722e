/*
 * A bill line with its id and bill type code.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.BIL
{
    public class BillDetail
    {
        public int Id { get; set; }
        public BillType Type { get; set; }
    }
}
