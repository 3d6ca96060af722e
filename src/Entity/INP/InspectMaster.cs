/*
 * Header of an inspection order, keyed by InspectNo, with its region, type, ATP flag and detail
 * lines.
 */
using System.Collections.Generic;

namespace com.Daldezo.Entity.INP
{
    public class InspectMaster
    {
        public string InspectNo { get; set; }
        public string Region { get; set; }
        public com.Daldezo.CodeMaster.InspectType Type { get; set; }
        public bool IsATP { get; set; }

        public IList<InspectDetail> InspectDetails;
    }
}
