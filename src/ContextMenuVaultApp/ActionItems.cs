namespace ContextMenuVaultApp
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Action Items Data Type
    /// used to hold multiple Parameter passed from vault and all other methods in App
    /// </summary>
    [DataContract()]
    public class ActionItems : ObjectDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionItems"/> class.
        /// </summary>
        public ActionItems()
        {
            this.ContextMenu = new FMContextMenu();
        }

        /// <summary>
        /// Gets or sets the context menu.
        /// </summary>
        /// <value>
        /// The context menu.
        /// </value>
        [DataMember(Name = "ContextMenu")]
        public FMContextMenu ContextMenu { get; set; }

        /// <summary>
        /// Gets or sets the current user identifier.
        /// </summary>
        /// <value>
        /// The current user identifier.
        /// </value>
        [DataMember(Name = "CurrentUserId")]
        public int CurrentUserId { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        [DataMember(Name = "ConnectionString")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is web API.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is web API; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsWebAPI")]
        public bool IsWebAPI { get; set; }

        /// <summary>
        /// Gets or sets the process batch identifier.
        /// </summary>
        /// <value>
        /// The process batch identifier.
        /// </value>
        [DataMember(Name = "ProcessBatch_Id")]
        public int ProcessBatch_Id { get; set; }
    }
}
