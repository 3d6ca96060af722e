namespace com.Daldezo.Entity.MRP.MD
{
    public class ItemDiscontinue
    {
        public int Id { get; set; }

        /// <summary>
        /// The item that replaces the discontinued OldItem.
        /// </summary>
        public string Item { get; set; }
        public string OldItem { get; set; }
    }
}
