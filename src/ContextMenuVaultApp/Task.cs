namespace ContextMenuVaultApp
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The task information type.
    /// </summary>
    public class Task
    {
        /// <summary>
        /// Gets or sets the task identifier.
        /// </summary>
        /// <value>
        /// The task identifier.
        /// </value>
        [DataMember]
        public string TaskID { get; set; }
        /// <summary>
        /// Gets or sets the type of the task.
        /// </summary>
        /// <value>
        /// The type of the task.
        /// </value>
        [DataMember]
        public string TaskType { get; set; }
        /// <summary>
        /// Gets or sets the task queue.
        /// </summary>
        /// <value>
        /// The task queue.
        /// </value>
        [DataMember]
        public string TaskQueue { get; set; }

    }
}
