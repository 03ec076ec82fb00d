namespace Tortalia.EasyDatabaseCreatorLogic.Models
{
    /// <summary>
    /// Semanticized column words used in tables
    /// </summary>
    public class ColumnWord
    {
        /// <summary>
        /// Pairs an integer id with a column word; neither value is checked here.
        /// </summary>
        public int ColumnWordId { get; set; }
        public string Word { get; set; }
    }
}
