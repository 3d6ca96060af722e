/*
 * Holds one operation of a routing, with its OpReference, a start date and an optional end date.
 */
using System;

namespace com.Daldezo.Entity.PRD
{
    public class RoutingDetail
    {
        public int Id { get; set; }
        public string Routing { get; set; }
        public int Operation { get; set; }
        public string OpReference { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
