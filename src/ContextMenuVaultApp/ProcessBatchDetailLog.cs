/*
 * Holds one process-batch log entry, which UpdateProcessBatchDetail serializes to JSON and posts
 * to the web API. StartTime defaults to the moment the object is created.
 */
using System;

namespace ContextMenuVaultApp
{
    public class ProcessBatchDetailLog
    {
        public int ProcessBatch_Id { get; set; }

        /// <summary>
        /// Uses the local clock, not UTC.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.Now;

        public string LogProcedureStep { get; set; }

        public string LogType { get; set; }

        public string LogText { get; set; }

        public string LogStatus { get; set; }

        public string MFTableName { get; set; }

        public string ColumnName { get; set; }

        public string ColumnValue { get; set; }

        public int? Validation_ID { get; set; }

        public int? Update_ID { get; set; }

        public string LogProcedureName { get; set; }

        public string ConnectionString { get; set; }
    }
}
