/*
 * Holds the vault application's settings (connection string, web API details and queue settings)
 * and turns the queue settings into run-time values and validation errors. The helper methods read
 * QueueSettings on every call, so each result reflects the currently loaded configuration. The
 * getters substitute defaults only for missing values and, for the poll interval, unparsable text.
 * The validation methods report out-of-range values as errors without changing them.
 */
namespace ContextMenuVaultApp
{
    using MFiles.VAF.Configuration;
    using MFiles.VAF.Configuration.AdminConfigurations;
    using MFiles.VAF.Extensions;
    using MFiles.VAF.Extensions.Configuration;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class Configuration : ConfigurationBase
    {
        /// <summary>
        /// Client Connection String with the information to authenticate with M-Files.
        /// </summary>
        [DataMember]
        [SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.SysAdmin)]
        public ConnectionString ConnectionString { get; set; }


        /// <summary>
        /// The settings for the web api
        /// </summary>
        [DataMember]
        [JsonConfEditorAttribute(Label = "Web Api Details")]
        public WebApiCredentials WebApiDetails { get; set; }

        /// <summary>
        /// Configure the settings by specifying the parameters most appropriate for processing the Context Menu application. After making changes to the settings the vault needs to be restarted.
        /// Note: Special care must be taken when configuring the queue so as not to overload the server unnecessarily. Finding the best settings varies greatly depending on what the actions in the queue do and how long they last.
        /// </summary>
        [DataMember]
        [JsonConfEditorAttribute(Label = "Settings", HelpText = "Configure the settings by specifying the parameters most appropriate for processing the Context Menu application. After making changes to the settings the vault needs to be restarted.\r\nNote: Special care must be taken when configuring the queue so as not to overload the server unnecessarily. Finding the best settings varies greatly depending on what the actions in the queue do and how long they last.")]
        public QueueSettings QueueSettings { get; set; }

        /// <summary>
        /// True only when queue settings exist and the concurrency is above one: an unset
        /// MaxConcurrency yields 1 and so false, while 4 yields true.
        /// </summary>
        public bool IsConcurrentQueueConfigured()
        {
            return QueueSettings != null && GetMaxConcurrency() > 1;
        }

        public int GetMaxConcurrency()
        {
            // Absent QueueSettings or an unset MaxConcurrency gives 1, meaning one task at a time;
            // a set value is returned as is, even one that validation would reject, such as 0.
            return QueueSettings?.MaxConcurrency ?? 1;
        }

        public System.TimeSpan GetTaskPollInterval()
        {
            // Missing queue settings or blank text use the default interval.
            if (string.IsNullOrWhiteSpace(QueueSettings?.TaskPollIntervalInTimeSpanFormat))
                return QueueSettings.DefaultTaskPollInterval;

            // TryParse accepts standard TimeSpan text, so "00:00:30" gives thirty seconds;
            // unparsable text also falls back to the default instead of throwing.
            if (System.TimeSpan.TryParse(QueueSettings.TaskPollIntervalInTimeSpanFormat, out System.TimeSpan taskPollInterval))
                return taskPollInterval;

            return QueueSettings.DefaultTaskPollInterval;
        }

        /// <summary>
        /// Returns an empty list when there are no queue settings, so an unconfigured queue never
        /// produces errors.
        /// </summary>
        internal IEnumerable<ValidationFinding> GetValidationFindings()
        {
            var findings = new List<ValidationFinding>();

            if (QueueSettings == null)
                return findings;

            // Both checks add to the same list, so one call can report a concurrency error and a
            // polling error together.
            ValidateAndAddConcurrencyFindingsIfNeeded(findings);
            ValidateAndAddPollingIntervalFindingsIfNeeded(findings);            

            return findings;
        }

        private void ValidateAndAddPollingIntervalFindingsIfNeeded(ICollection<ValidationFinding> findings)
        {
            // Blank text is accepted because GetTaskPollInterval substitutes the default for it.
            if (string.IsNullOrWhiteSpace(QueueSettings.TaskPollIntervalInTimeSpanFormat))
                return;

            if (!System.TimeSpan.TryParse(QueueSettings.TaskPollIntervalInTimeSpanFormat, out System.TimeSpan taskPollInterval))
            {
                findings.Add(ToValidationFindingError(QueueSettings.QueuePollingIntervalLabel, $"{QueueSettings.QueuePollingIntervalLabel}: {QueueSettings.TaskPollIntervalInTimeSpanFormat} is not a valid timespan value. Format required: (hh:mm:ss.fff)"));
                // Stops after a parse error so that no range message is added for a value that
                // could not be read.
                return;
            }

            // Both bounds are inclusive, so a value equal to either limit passes.
            if (taskPollInterval < QueueSettings.AllowedMinimumPollInterval || taskPollInterval > QueueSettings.AllowedMaximumPollInterval)
            {
                findings.Add(ToValidationFindingError(QueueSettings.QueuePollingIntervalLabel, $"{QueueSettings.QueuePollingIntervalLabel} is not in the allowed range: {QueueSettings.AllowedMinimumPollInterval}-{QueueSettings.AllowedMaximumPollInterval}."));
            }
        }

        private void ValidateAndAddConcurrencyFindingsIfNeeded(List<ValidationFinding> findings)
        {
            // An unset value is allowed, and GetMaxConcurrency treats it as 1.
            if (!QueueSettings.MaxConcurrency.HasValue)
                return;

            // Zero or negative values fail, as does anything above MaxAllowedConcurrency.
            if (QueueSettings.MaxConcurrency.Value < 1 || QueueSettings.MaxConcurrency.Value > QueueSettings.MaxAllowedConcurrency)
            {
                findings.Add(ToValidationFindingError(QueueSettings.MaximumQueueConcurrencyLabel, $"{QueueSettings.MaximumQueueConcurrencyLabel} value is not in the allowed range: 1-{QueueSettings.MaxAllowedConcurrency}."));
            }
        }

        /// <summary>
        /// Every finding produced here is an error, with the setting's label as its reference.
        /// </summary>
        private ValidationFinding ToValidationFindingError(string reference, string message)
        {
            return new ValidationFinding(ValidationFindingType.Error, reference, message);
        }
    }
}
