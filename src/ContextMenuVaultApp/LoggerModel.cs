/*
 * Carries the details of one log entry (log type, action, object, procedure, job, exception,
 * message and function name) as a serializable data contract.
 */
namespace ContextMenuVaultApp
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class LoggerModel
    {
        [DataMember]
        public int LogType { get; set; }

        [DataMember]
        public string ActionType { get; set; }

        /// <summary>
        /// BatchId has no DataMember attribute, so data contract serialization leaves it out.
        /// </summary>
        public string BatchId { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public string ProcedureName { get; set; }

        [DataMember]
        public string JobNumber { get; set; }

        [DataMember]
        public Exception Exception { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string FunctionName { get; set; }
    }
}
