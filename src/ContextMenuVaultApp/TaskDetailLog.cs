namespace ContextMenuVaultApp
{
    using System;
    using System.Runtime.Serialization;

    [DataContract()]
    public class TaskDetailLog
    {
        /// <summary>
        /// Gets or sets the action items.
        /// </summary>
        /// <value>
        /// The action items.
        /// </value>
        [DataMember]
        public ActionItems ActionItems { get; set; }
        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>
        /// The task.
        /// </value>
        public Task Task { get; set; }
        /// <summary>
        /// Gets or sets the type of the log.
        /// </summary>
        /// <value>
        /// The type of the log.
        /// </value>
        [DataMember]
        public string LogType { get; set; }

        /// <summary>
        /// Gets or sets the log status.
        /// </summary>
        /// <value>
        /// The log status.
        /// </value>
        [DataMember]
        public string LogStatus { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public Exception Exception { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [DataMember]
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets the name of the function.
        /// </summary>
        /// <value>
        /// The name of the function.
        /// </value>
        [DataMember]
        public string FunctionName { get; set; }
        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the log text.
        /// </summary>
        /// <value>
        /// The log text.
        /// </value>
        [DataMember]
        public string LogText { get; set; }

        /// <summary>
        /// Gets or sets the name of the mf table.
        /// </summary>
        /// <value>
        /// The name of the mf table.
        /// </value>
        [DataMember]
        public string MFTableName { get; set; }

        /// <summary>
        /// Gets or sets the validation identifier.
        /// </summary>
        /// <value>
        /// The validation identifier.
        /// </value>
        [DataMember]
        public string Validation_ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>
        /// The name of the column.
        /// </value>
        [DataMember]
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the column value.
        /// </summary>
        /// <value>
        /// The column value.
        /// </value>
        [DataMember]
        public string ColumnValue { get; set; }

        /// <summary>
        /// Gets or sets the update identifier.
        /// </summary>
        /// <value>
        /// The update identifier.
        /// </value>
        [DataMember]
        public string Update_ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the log procedure.
        /// </summary>
        /// <value>
        /// The name of the log procedure.
        /// </value>
        [DataMember]
        public string LogProcedureName { get; set; }

        /// <summary>
        /// Gets or sets the log procedure step.
        /// </summary>
        /// <value>
        /// The log procedure step.
        /// </value>
        [DataMember]
        public string LogProcedureStep { get; set; }
    }
}
