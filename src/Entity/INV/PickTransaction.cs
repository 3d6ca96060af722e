/*
 * A pick record of a handling unit or lot in a location bin, with the IsPick flag and the user and
 * time it was recorded.
 */
using System;

namespace com.Daldezo.Entity.INV
{
    public class PickTransaction
    {
        public int Id { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string Item { get; set; }
        public string Location { get; set; }
        public string Bin { get; set; }
        public bool IsPick { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
