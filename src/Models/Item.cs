using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace telnevo.Modules.oauthclientsso.Models
{
    /// <summary>
    /// One login button of the module: ItemName is the app's display name and ItemDescription
    /// its key in the "appslist" setting.
    /// </summary>
    [PrimaryKey("ItemId", AutoIncrement = true)]
    [Scope("ModuleId")]
    public class Item
    {
        public int ItemId { get; set; }

        public int ModuleId { get; set; }

        public string ItemName { get; set; }

        public string ItemDescription { get; set; }

        public int CreatedByUserId { get; set; }

        public DateTime CreatedOnDate { get; set; }

        public int LastModifiedByUserId { get; set; }

        public DateTime LastModifiedOnDate { get; set; }
    }
}
