using System;

namespace Tortalia.EasyDatabaseCreatorLogic.Models
{
    /// <summary>
    /// Semanticized keywords used in tables
    /// </summary>
    [Serializable]    
    public class KeywordItem
    {
        /// <summary>
        /// Keyword with its type and length; Length is a string, not a number.
        /// </summary>
        public string Keyword { get; set; }
        public string Type { get; set; }
        public string Length { get; set; }

    }
}
