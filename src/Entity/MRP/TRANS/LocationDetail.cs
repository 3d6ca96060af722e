/*
 * Holds only an Id and the SnapTime the row belongs to.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class LocationDetail
    {
        public int Id { get; set; }
        public DateTime SnapTime { get; set; }
    }
}
