namespace com.Daldezo.Entity.MRP.MD
{
    public class ProductType
    {
        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Its shift plans keep a row per turn when a release sequences them.
        /// </summary>
        public bool NeedTurn { get; set; }

        /// <summary>
        /// Its shift plans are released frozen.
        /// </summary>
        public bool NeedFreeze { get; set; }
    }
}
