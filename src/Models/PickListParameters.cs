/*
 * Holds a pick list's caption, choices, multi-select flag and note, which the creator view's
 * ShowPickList receives.
 */
using System.Collections.Generic;
using KellermanSoftware.NetDataAccessLayer;

namespace Tortalia.EasyDatabaseCreatorLogic.Models
{
    public class PickListParameters
    {
        public string Caption { get; set; }
        public List<string> List { get; set; }
        public bool MultiSelect { get; set; }
        public string Note { get; set; }

    }
}
