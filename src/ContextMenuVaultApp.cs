/*
 * Runs an M-Files vault application that gives clients two vault extension methods: one returns
 * the context menu items as JSON, and one performs a chosen item. At start it reads the connection
 * string from configuration, checks the Web API login when an API URL is set, and builds a
 * sequential or concurrent task queue from QueueSettings. PerformAction fills the incoming
 * ActionItems with the user, connection and batch data. It then returns a URL, queues the item for
 * ProcessTask, or runs it at once. Failures are written to the log and to SysErrorLog, whose
 * entries the dashboard lists with help items from an embedded XML resource.
 */
using ContextMenuVaultApp.src;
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
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using Vault = MFilesAPI.Vault;

namespace ContextMenuVaultApp
{
	/// <summary>
	/// The entry point for this Vault Application Framework application.
	/// </summary>
	public class VaultApplication
		: ConfigurableVaultApplicationBase<MyConfiguration>
	{
		/// <summary>
		/// Both processor kinds receive this queue id and task type, and ProcessTask handles every
		/// task added under them.
		/// </summary>
		private const string QueueId = "ContextMenuVaultApp.VaultApplication";

		private const string TaskTypePerformAction = "PerformAction";

		private static readonly ILogger Logger = LogManager.GetLogger(typeof(VaultApplication));

		private readonly ConnectionConfiguration connectionConfiguration = new ConnectionConfiguration();

		/// <summary>
		/// The connection string that the actions run with.
		/// </summary>
		public string ConnectionString { get; private set; }

		/// <summary>
		/// Whether the connection string came from the Web API.
		/// </summary>
		public bool IsWebAPI { get; private set; }

		/// <summary>
		/// The queue of the asynchronous actions, as QueueSettings configure it.
		/// </summary>
		public TaskProcessorBase<CustomDirective> TaskProcessor { get; private set; }

		protected override NLogLogManager GetLogManager()
		{
			return new MyLogManager();
		}

		protected override void StartApplication()
		{
			// These two values are set before the queue is built, and PerformAction copies them
			// into every ActionItems. A null WebApiDetails or an empty ApiURL makes IsWebAPI
			// false.
			ConnectionString = connectionConfiguration.GetConnectionString(Configuration);
			IsWebAPI = !string.IsNullOrEmpty(Configuration.WebApiDetails?.ApiURL);
			// The token check runs only when IsWebAPI is true. A failed login or a missing
			// connection string is reported but does not stop the start.
			if (IsWebAPI && ContextMenuService.GetToken(connectionConfiguration.GetApiCredentials(Configuration)) == null)
				ReportError($"Web API login failed: {ContextMenuService.ApiUrl}");
			if (string.IsNullOrEmpty(ConnectionString))
				ReportError("No connection string: check the Web API or database details");

			// MaxConcurrency null or 1 gives a sequential queue, and 4 gives a concurrent queue of
			// at most 4. Both use the poll interval, which is 1 second when none is set.
			TaskProcessor = Configuration.IsConcurrentQueueConfigured()
				? (TaskProcessorBase<CustomDirective>)new ConcurrentTaskProcessor<CustomDirective>(QueueId, TaskTypePerformAction, ProcessTask, Configuration.GetMaxConcurrency(), Configuration.GetTaskPollInterval())
				: new SequentialTaskProcessor<CustomDirective>(QueueId, TaskTypePerformAction, ProcessTask, Configuration.GetTaskPollInterval());
		}

		protected override IEnumerable<ValidationFinding> CustomValidation(Vault vault, MyConfiguration config)
		{
			// Keeps the base findings and appends the queue findings, so both show together in the
			// configuration editor.
			var findings = new List<ValidationFinding>(base.CustomValidation(vault, config));
			findings.AddRange(config.GetValidationFindings());
			return findings;
		}

		/// <summary>
		/// Returns the context menu's items as a JSON table.
		/// </summary>
		[VaultExtensionMethod("ContextMenu.GetContextMenu")]
		private string GetContextMenu(EventHandlerEnvironment env)
		{
			// The result of ContextMenuService.GetContextMenu for the given name is serialized
			// with Json.NET, so the caller receives JSON text.
			return JsonConvert.SerializeObject(ContextMenuService.GetContextMenu("spMFGetContextMenu"));
		}

		/// <summary>
		/// Performs the context menu item in the input, an ActionItems in JSON.
		/// </summary>
		[VaultExtensionMethod("ContextMenu.PerformAction")]
		private string PerformAction(EventHandlerEnvironment env)
		{
			// The input must be an ActionItems in JSON. ActionType is cast to Enum.Actions to
			// choose the path below.
			var actionItems = JsonConvert.DeserializeObject<ActionItems>(env.Input);
			var actionType = (Enum.Actions)actionItems.ContextMenu.ActionType;
			// A WebURL item returns its Action text as it stands. It skips the user and batch
			// setup, the menu update and the queue.
			if (actionType == Enum.Actions.WebURL)
				return actionItems.ContextMenu.Action;

			// These fields are filled before GetProcessBatch_Id and the queueing, so both receive
			// the completed object.
			actionItems.CurrentUserId = env.CurrentUserID;
			actionItems.ConnectionString = ConnectionString;
			actionItems.IsWebAPI = IsWebAPI;
			actionItems.ProcessBatch_Id = ContextMenuService.GetProcessBatch_Id(actionItems);
			// Every action that is not a URL reaches this call before it runs, whether it is
			// queued or run at once.
			ContextMenuService.UpdateContextMenu(actionItems.CurrentUserId, actionItems.ContextMenu.Id);

			string result;
			// ISAsync is checked first, so a queued item never takes the NoContext path. The
			// queued result is a notice, not the action's output. NoContext types pass only the
			// action text, connection, menu id and batch id, while other types pass the whole
			// ActionItems.
			if (actionItems.ContextMenu.ISAsync)
			{
				// DisplayName is set here because ProcessTask uses it in its failure message.
				TaskProcessor.AddTask(new CustomDirective(actionItems, new TaskDetailLog()) { DisplayName = actionItems.ContextMenu.ActionName });
				result = $"{actionItems.ContextMenu.ActionName} is queued";
			}
			else if (actionType == Enum.Actions.NoContextFromMenu || actionType == Enum.Actions.NoContextFromEvent)
				result = ContextMenuService.PerformAction(actionItems.ContextMenu.Action, ConnectionString, actionItems.ContextMenu.Id, actionItems.ProcessBatch_Id);
			else
				result = ContextMenuService.PerformAction(actionItems, new TaskDetailLog());

			// A null or empty result is reported as a failure but is still returned to the caller.
			if (string.IsNullOrEmpty(result))
				ReportError($"{actionItems.ContextMenu.ActionName} failed");
			return result;
		}

		/// <summary>
		/// Runs a queued action.
		/// </summary>
		private void ProcessTask(TaskProcessorJob<CustomDirective> job)
		{
			// Stamps the job's task id, type and queue onto the directive's log before the action
			// runs, so that log can be tied to this job.
			var directive = job.Directive;
			directive.ObjTaskDetailLog.Task = new Task { TaskID = job.TaskId, TaskType = job.TaskType, TaskQueue = job.QueueId };
			// A null or empty result from the queued action is reported under the display name set
			// when the task was added.
			if (string.IsNullOrEmpty(ContextMenuService.PerformAction(directive.ObjActionItem, directive.ObjTaskDetailLog)))
				ReportError($"{directive.DisplayName} failed in the queue");
		}

		/// <summary>
		/// Shows the help items and the recent errors.
		/// </summary>
		public override string GetDashboardContent()
		{
			XMLDashboard.DashBoardDetails dashboard;
			// The embedded XML resource is read and deserialized again on every dashboard request.
			using (var stream = typeof(VaultApplication).Assembly.GetManifestResourceStream("XMLDashboard.xml"))
				dashboard = (XMLDashboard.DashBoardDetails)new XmlSerializer(typeof(XMLDashboard.DashBoardDetails)).Deserialize(stream);

			var html = new StringBuilder("<h2>Context Menu</h2><ul>");
			// Titles, descriptions and help texts are HTML-encoded, and links are
			// attribute-encoded, before they go into the markup.
			foreach (var item in dashboard.List)
				html.Append($"<li><a href=\"{HttpUtility.HtmlAttributeEncode(item.HelpLink)}\">{HttpUtility.HtmlEncode(item.Title)}</a>: {HttpUtility.HtmlEncode(item.Description)}<br/>{HttpUtility.HtmlEncode(item.Helptext)}</li>");
			html.Append("</ul><h3>Errors</h3><ul>");
			// Errors are keyed by time, and the newest ones are listed first.
			foreach (var error in SysErrorLog.lstErrorLogs.OrderByDescending(e => e.Key))
				html.Append($"<li>{error.Key:yyyy-MM-dd HH:mm:ss} {HttpUtility.HtmlEncode(error.Value)}</li>");
			return html.Append("</ul>").ToString();
		}

		private static void ReportError(string message)
		{
			// The logger is null-checked, so the message still reaches SysErrorLog when no logger
			// exists.
			Logger?.Error(message);
			SysErrorLog.ReportEventLogToConfigurator(message);
		}
	}

	/// <summary>
	/// Defines a log manager that creates an NLog-based logger.
	/// </summary>
	public class MyLogManager : NLogLogManager
	{
		public override List<ILogSensitivityFilter> GetDefaultSensitivityFilters()
		{
			// Adds three filters to the base list and keeps the defaults.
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
			// Adds the task queue, type and id and the broadcast ids to the default scope
			// properties for the log layout.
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

		/// <summary>
		/// StartApplication reads this only at start, so queue changes take effect after the vault
		/// restarts.
		/// </summary>
		[DataMember, JsonConfEditor(Label = "Settings", HelpText = "Configure the settings by specifying the parameters most appropriate for processing the Context Menu application. After making changes to the settings the vault needs to be restarted.\r\nNote: Special care must be taken when configuring the queue so as not to overload the server unnecessarily. Finding the best settings varies greatly depending on what the actions in the queue do and how long they last.")]
		public QueueSettings QueueSettings { get; set; }

		public bool IsConcurrentQueueConfigured()
		{
			// Null settings, or a MaxConcurrency of null or 1, mean sequential processing.
			return QueueSettings != null && GetMaxConcurrency() > 1;
		}

		public int GetMaxConcurrency()
		{
			// Returns 1 when the settings or the value is missing. The 1 to 100 range is enforced
			// only by validation.
			return QueueSettings?.MaxConcurrency ?? 1;
		}

		public TimeSpan GetTaskPollInterval()
		{

			// A null, empty or blank value uses the 1 second default. With null settings this line
			// returns the static default instead of dereferencing.
			if (string.IsNullOrWhiteSpace(QueueSettings?.TaskPollIntervalInTimeSpanFormat))
				return QueueSettings.DefaultTaskPollInterval;

			// "00:00:05" gives 5 seconds, and "abc" falls back to 1 second. No range is applied
			// here, so "00:10:00" is used as 10 minutes even though validation flags it.
			return TimeSpan.TryParse(QueueSettings.TaskPollIntervalInTimeSpanFormat, out TimeSpan result) ? result : QueueSettings.DefaultTaskPollInterval;
		}

		/// <summary>
		/// Null QueueSettings yields no findings, since all defaults then apply.
		/// </summary>
		internal IEnumerable<ValidationFinding> GetValidationFindings()
		{
			var findings = new List<ValidationFinding>();

			if (QueueSettings == null)
				return findings;

			// Concurrency is checked before polling, and each check adds at most one error.
			ValidateAndAddConcurrencyFindingsIfNeeded(findings);
			ValidateAndAddPollingIntervalFindingsIfNeeded(findings);

			return findings;
		}

		private void ValidateAndAddPollingIntervalFindingsIfNeeded(ICollection<ValidationFinding> findings)
		{
			// A blank interval is not an error, because GetTaskPollInterval uses the default for
			// it.
			if (string.IsNullOrWhiteSpace(QueueSettings.TaskPollIntervalInTimeSpanFormat))
				return;

			// An unparseable value gets a format error, and the range check is skipped.
			if (!TimeSpan.TryParse(QueueSettings.TaskPollIntervalInTimeSpanFormat, out TimeSpan result))
			{
				findings.Add(ToValidationFindingError(QueueSettings.QueuePollingIntervalLabel, $"{QueueSettings.QueuePollingIntervalLabel}: {QueueSettings.TaskPollIntervalInTimeSpanFormat} is not a valid timespan value. Format required: (hh:mm:ss.fff)"));
				return;
			}

			// The bounds are inclusive, from 100 ms to 1 minute. "00:00:00.050" and "00:02:00" are
			// both errors.
			if (result < QueueSettings.AllowedMinimumPollInterval || result > QueueSettings.AllowedMaximumPollInterval)
			{
				findings.Add(ToValidationFindingError(QueueSettings.QueuePollingIntervalLabel, $"{QueueSettings.QueuePollingIntervalLabel} is not in the allowed range: {QueueSettings.AllowedMinimumPollInterval}-{QueueSettings.AllowedMaximumPollInterval}."));
			}
		}

		private void ValidateAndAddConcurrencyFindingsIfNeeded(List<ValidationFinding> findings)
		{
			// A null value is allowed, because it is treated as 1.
			if (!QueueSettings.MaxConcurrency.HasValue)
				return;

			// Values from 1 to 100 pass. For example, 0 and 101 each add one error.
			if (QueueSettings.MaxConcurrency.Value < 1 || QueueSettings.MaxConcurrency.Value > QueueSettings.MaxAllowedConcurrency)
			{
				findings.Add(ToValidationFindingError(QueueSettings.MaximumQueueConcurrencyLabel, $"{QueueSettings.MaximumQueueConcurrencyLabel} value is not in the allowed range: 1-{QueueSettings.MaxAllowedConcurrency}."));
			}
		}

		/// <summary>
		/// Every finding built here is an Error, keyed by the field label.
		/// </summary>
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
		/// <summary>
		/// MaxConcurrency validation uses this as its upper bound.
		/// </summary>
		public const int MaxAllowedConcurrency = 100;

		public const int DefaultConcurrency = 1;

		/// <summary>
		/// Used when the interval text is blank or cannot be parsed.
		/// </summary>
		public static readonly TimeSpan DefaultTaskPollInterval = TimeSpan.FromSeconds(1);

		/// <summary>
		/// The lower and upper bounds of the interval range are checked only in
		/// ValidateAndAddPollingIntervalFindingsIfNeeded.
		/// </summary>
		public static readonly TimeSpan AllowedMinimumPollInterval = TimeSpan.FromMilliseconds(100);

		public static readonly TimeSpan AllowedMaximumPollInterval = TimeSpan.FromMinutes(1);

		/// <summary>
		/// These labels are used as editor labels, as finding references, and in finding messages.
		/// </summary>
		public const string MaximumQueueConcurrencyLabel = "Maximum Queue Concurrency";

		public const string QueuePollingIntervalLabel = "Queue Polling Interval";

		/// <summary>
		/// Null is treated as 1, which means sequential processing.
		/// </summary>
		[DataMember, JsonConfEditor(DefaultValue = QueueSettings.DefaultConcurrency, Label = QueueSettings.MaximumQueueConcurrencyLabel, HelpText = "This integer value specifies the type of the queue to process the Context Menu actions. A value of one (1) defines the queue to use sequential processing: all actions will be executed one by one in the order they were actioned. A value greater than one (1) defines the queue to use concurrent processing: the maximum number of multiple actions to be processed concurrently. The default value is one (1). \r\nNote: Increasing the concurrency does not mean that the number of actions processed within a given time will increase – on the contrary, it could even decrease and potentially have a negative effect on the server.")]
		public int? MaxConcurrency { get; set; }


		/// <summary>
		/// Stored as text and read with TimeSpan.TryParse, so bad input is caught in validation
		/// rather than on load.
		/// </summary>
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
