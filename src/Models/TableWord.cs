namespace Tortalia.EasyDatabaseCreatorLogic.Models
{
    /// <summary>
    /// Semantic table word
    /// </summary>      
    public class TableWord
    {
        /// <summary>
        /// Pairs an integer id with a table word; neither value is checked here.
        /// </summary>
        public int TableWordId { get; set; }
        public string Word { get; set; }
    }
}
