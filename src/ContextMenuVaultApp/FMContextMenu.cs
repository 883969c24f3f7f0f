/*
 * Holds the settings of one context menu entry. The ActionItems constructor creates an empty
 * instance, so ContextMenu starts non-null, with zero ids, null strings and false flags until they
 * are set.
 */
namespace ContextMenuVaultApp
{
    using System.Runtime.Serialization;

    public class FMContextMenu
    {
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [DataMember(Name = "ActionName")]
        public string ActionName { get; set; }

        [DataMember(Name = "Action")]
        public string Action { get; set; }

        [DataMember(Name = "ActionType")]
        public int ActionType { get; set; }

        [DataMember(Name = "IsProcessingRunning")]
        public bool IsProcessingRunning { get; set; }

        [DataMember(Name = "ISAsync")]
        public bool ISAsync { get; set; }

        [DataMember(Name = "UserGroupId")]
        public int UserGroupId { get; set; }
    }
}
