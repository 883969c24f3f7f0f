using ContextMenuWebAPI.Models;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Configuration.Logging.NLog;
using MFiles.VAF.Extensions;
using MFiles.VAF.Extensions.Configuration;
using MFiles.VAF.MultiserverMode;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Web;
using Vault = MFilesAPI.Vault;

namespace ContextMenuVaultApp
{
	/// <summary>
	/// Defines a log manager that creates an NLog-based logger.
	/// </summary>
	public class MyLogManager : NLogLogManager
	{
		public override List<ILogSensitivityFilter> GetDefaultSensitivityFilters()
		{
			var filters = base.GetDefaultSensitivityFilters();

			filters.Add(new EventHandlerEnvironmentLogSensitivityFilter());
			filters.Add(new TaskManagerEventArgsSensitivityFilter());
			filters.Add(new ObjVerExLogSensitivityFilter());
			return filters;
		}

		/// <summary>
		/// Get the MFilesScopeProperties that should be defined in our layout
		/// </summary>
		public override List<string> GetDefaultMFilesScopePropertiesForLayout()
		{
			List<string> properties = base.GetDefaultMFilesScopePropertiesForLayout();
			properties.Add("mf-task-queue");
			properties.Add("mf-task-type");
			properties.Add("mf-task-id");
			properties.Add("mf-broadcast-ids");
			return properties;
		}
	}

	/// <summary>
	/// Defines the configuration data structure for this Vault Application.
	/// </summary>
	[DataContract]
	public class MyConfiguration
		:
			ConfigurationBase
	{
		private ILogger Logger { get; set; }

		/// <summary>
		/// Database and Server name connection
		/// </summary>
		[DataMember, Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
		public ConnectionString ConnectionString { get; set; }


		/// <summary>
		/// Web Api creadentials information
		/// </summary>
		[DataMember, JsonConfEditor(Label = "Web Api Details")]
		public WebApiCredentials WebApiDetails { get; set; }

		[DataMember, JsonConfEditor(Label = "Settings", HelpText = "Configure the settings by specifying the parameters most appropriate for processing the Context Menu application. After making changes to the settings the vault needs to be restarted.\r\nNote: Special care must be taken when configuring the queue so as not to overload the server unnecessarily. Finding the best settings varies greatly depending on what the actions in the queue do and how long they last.")]
		public QueueSettings QueueSettings { get; set; }

		public bool IsConcurrentQueueConfigured()
		{
			int actualConcurrency = GetMaxConcurrency();

			return QueueSettings != null && actualConcurrency > 1;
		}

		public int GetMaxConcurrency()
		{
			return QueueSettings?.MaxConcurrency ?? 1;
		}

		public TimeSpan GetTaskPollInterval()
		{

			if (string.IsNullOrWhiteSpace(QueueSettings?.TaskPollIntervalInTimeSpanFormat))
				return QueueSettings.DefaultTaskPollInterval;

			return TimeSpan.TryParse(QueueSettings.TaskPollIntervalInTimeSpanFormat, out TimeSpan result) ? result : QueueSettings.DefaultTaskPollInterval;
		}

		internal IEnumerable<ValidationFinding> GetValidationFindings()
		{
			var findings = new List<ValidationFinding>();

			if (QueueSettings == null)
				return findings;

			ValidateAndAddConcurrencyFindingsIfNeeded(findings);
			ValidateAndAddPollingIntervalFindingsIfNeeded(findings);

			return findings;
		}

		private void ValidateAndAddPollingIntervalFindingsIfNeeded(ICollection<ValidationFinding> findings)
		{
			if (string.IsNullOrWhiteSpace(QueueSettings.TaskPollIntervalInTimeSpanFormat))
				return;

			if (!TimeSpan.TryParse(QueueSettings.TaskPollIntervalInTimeSpanFormat, out TimeSpan result))
			{
				findings.Add(ToValidationFindingError(QueueSettings.QueuePollingIntervalLabel, $"{QueueSettings.QueuePollingIntervalLabel}: {QueueSettings.TaskPollIntervalInTimeSpanFormat} is not a valid timespan value. Format required: (hh:mm:ss.fff)"));
				return;
			}

			if (result < QueueSettings.AllowedMinimumPollInterval || result > QueueSettings.AllowedMaximumPollInterval)
			{
				findings.Add(ToValidationFindingError(QueueSettings.QueuePollingIntervalLabel, $"{QueueSettings.QueuePollingIntervalLabel} is not in the allowed range: {QueueSettings.AllowedMinimumPollInterval}-{QueueSettings.AllowedMaximumPollInterval}."));
			}
		}

		private void ValidateAndAddConcurrencyFindingsIfNeeded(List<ValidationFinding> findings)
		{
			if (!QueueSettings.MaxConcurrency.HasValue)
				return;

			if (QueueSettings.MaxConcurrency.Value < 1 || QueueSettings.MaxConcurrency.Value > QueueSettings.MaxAllowedConcurrency)
			{
				findings.Add(ToValidationFindingError(QueueSettings.MaximumQueueConcurrencyLabel, $"{QueueSettings.MaximumQueueConcurrencyLabel} value is not in the allowed range: {1}-{QueueSettings.MaxAllowedConcurrency}."));
			}
		}

		private ValidationFinding ToValidationFindingError(string reference, string message)
		{
			return new ValidationFinding(
				ValidationFindingType.Error,
				reference,
				message);
		}
	}


	[DataContract]
	public class QueueSettings
	{
		public const int MaxAllowedConcurrency = 100;

		public const int DefaultConcurrency = 1;

		public static readonly TimeSpan DefaultTaskPollInterval = TimeSpan.FromSeconds(1);

		public static readonly TimeSpan AllowedMinimumPollInterval = TimeSpan.FromMilliseconds(100);

		public static readonly TimeSpan AllowedMaximumPollInterval = TimeSpan.FromMinutes(1);

		public const string MaximumQueueConcurrencyLabel = "Maximum Queue Concurrency";

		public const string QueuePollingIntervalLabel = "Queue Polling Interval";

		[DataMember, JsonConfEditor(DefaultValue = QueueSettings.DefaultConcurrency, Label = QueueSettings.MaximumQueueConcurrencyLabel, HelpText = "This integer value specifies the type of the queue to process the Context Menu actions. A value of one (1) defines the queue to use sequential processing: all actions will be executed one by one in the order they were actioned. A value greater than one (1) defines the queue to use concurrent processing: the maximum number of multiple actions to be processed concurrently. The default value is one (1). \r\nNote: Increasing the concurrency does not mean that the number of actions processed within a given time will increase – on the contrary, it could even decrease and potentially have a negative effect on the server.")]
		public int? MaxConcurrency { get; set; }


		[DataMember, JsonConfEditor(DefaultValue = "00:00:01.000", Label = QueueSettings.QueuePollingIntervalLabel, HelpText = "This timespan value represents the duration of time or elapsed time measured as a positive number of hours, minutes, seconds, and fractions of a second (hh:mm:ss.fff) that can pass between the polling intervals of the Context Menu actions in the queue. The default value is one second (00:00:01.000).\r\nNote: Decreasing the timespan does not mean that the number of actions processed within a given time will increase – on the contrary, it could even decrease and potentially have a negative effect on the server.")]
		public string TaskPollIntervalInTimeSpanFormat { get; set; }
	}

	/// <summary>
	/// Servername and Database name
	/// </summary>
	[DataContract]
	public class ConnectionString
	{
		/// <summary>
		/// Database name
		/// </summary>
		[DataMember, JsonConfEditor(HelpText = "Required for on-premise; not used in M-Files Cloud installations"), Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin)]
		public string DatabaseName;

		/// <summary>
		/// Servername
		/// </summary>
		[DataMember, JsonConfEditor(HelpText = "Required for on-premise; not used in M-Files Cloud installations"), Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin)]
		public string ServerName { get; set; }

		/// <summary>
		/// Username for authentication
		/// </summary>
		[DataMember, JsonConfEditor(HelpText = "Required for on-premise and M-Files Cloud installations"), Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
		public string Username { get; set; }

		/// <summary>
		/// Password for authentication
		/// </summary>
		[DataMember, JsonConfEditor(HelpText = "Required for on-premise and M-Files Cloud installations"), Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin, IsPassword = true)]
		public string Password { get; set; }
	}
}
