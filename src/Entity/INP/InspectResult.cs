using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INP
{
    /// <summary>
    /// The judgement of JudgeQty (in the detail's Uom) of one inspect detail.
    /// </summary>
    public class InspectResult
    {
        public int Id { get; set; }
        public int InspectDetailId { get; set; }
        public JudgeResult JudgeResult { get; set; }
        public decimal JudgeQty { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
