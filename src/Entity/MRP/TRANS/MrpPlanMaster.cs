/*
 * Header of a plan run, keyed by its PlanVersion time. It records the SnapTime it refers to, the
 * source plan version, DateIndex, ResourceGroup, a MessageType status and a release flag, and who
 * created and last changed it and when.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpPlanMaster
    {
        public DateTime PlanVersion { get; set; }
        public DateTime SnapTime { get; set; }
        public DateTime SourcePlanVersion { get; set; }
        public string DateIndex { get; set; }
        public ResourceGroup ResourceGroup { get; set; }
        public MessageType Status { get; set; }
        public bool IsRelease { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateDate { get; set; }
        public int LastModifyUserId { get; set; }
        public string LastModifyUserName { get; set; }
        public DateTime LastModifyDate { get; set; }
    }
}
