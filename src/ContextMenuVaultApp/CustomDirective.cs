namespace ContextMenuVaultApp
{
    using MFiles.VAF.Extensions;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// This defines a task directive type. We derive from a built-in directive type.
    /// </summary>
    [DataContract]
    public class CustomDirective : TaskDirectiveWithDisplayName
    {
        #region Constructors
        /// <summary>
        /// Data type class level variable
        /// Objected created for ActionItems Data Type
        /// </summary>
        [DataMember]
        public ActionItems ObjActionItem { get; set; }

        /// <summary>
        /// Data type class level variable
        /// Objected created for TaskDetailLog Data Type
        /// </summary>
        [DataMember]
        public TaskDetailLog ObjTaskDetailLog { get; set; }

        /// <summary>
        ///	Default constructor. 
        /// </summary>
        public CustomDirective() : base() { }

        /// <summary>
        /// Result object constructor.
        /// </summary>
        /// <param name="actionItems">Action Item Object to handle this directive.</param>
        /// <param name="taskDetailLog">Object to log detail of webservice after operation is completed </param>
        public CustomDirective(ActionItems actionItems, TaskDetailLog taskDetailLog) : this()
        {
            if (null == actionItems)
                throw new ArgumentNullException("actionItems");

            this.ObjActionItem = actionItems;

            if (null == taskDetailLog)
                throw new ArgumentNullException("taskDetailLog");
            this.ObjTaskDetailLog = taskDetailLog;
        }
        #endregion
    }
}
