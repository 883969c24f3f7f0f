/*
 * Drives VaultApplication the way the host example does: StartOperations with a MyConfiguration
 * pointing at the replacement, then extension methods by identifier, the task queue and the
 * dashboard. Results are checked from return values and from the rows the replacement records,
 * read back through ContextMenuService.ExecuteProcedureWithoutParam.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContextMenuVaultApp.src;
using MFiles.VAF.MultiserverMode;
using MFilesAPI;
using Newtonsoft.Json;
using Xunit;

namespace ContextMenuVaultApp.Tests
{
	/// <summary>
	/// The application's jobs, as the host example joins them, against the Web API replacement.
	/// </summary>
	public class VaultApplicationTests : WebApiTestBase
	{
		/// <summary>
		/// A menu item 3 request with an object. The replacement turns ObjectTypeID, ObjectID,
		/// Objectver and ClassID into the log text "object 136-42 version 3 of class 78". With no
		/// ISAsync flag it runs synchronously.
		/// </summary>
		private const string WithObject = "{\"ObjectID\":\"42\",\"ObjectTypeID\":\"136\",\"Objectver\":\"3\",\"ClassID\":\"78\",\"ContextMenu\":{\"Id\":3,\"ActionName\":\"Update customer\",\"Action\":\"spMFUpdateCustomer\",\"ActionType\":3}}";

		public VaultApplicationTests()
		{
			// The error log is static and outlives each test instance, so it is emptied before
			// every test; tests then assert it stayed empty.
			SysErrorLog.lstErrorLogs.Clear();
		}

		/// <summary>
		/// The default password is the one the replacement accepts. Any other makes the login fail.
		/// A null queueSettings leaves the queue at its defaults.
		/// </summary>
		private VaultApplication Start(string apiPassword = "context-menu", QueueSettings queueSettings = null)
		{
			var application = new VaultApplication();
			application.StartOperations(new Vault(), new MyConfiguration
			{
				WebApiDetails = new WebApiCredentials { ApiURL = Url.TrimEnd('/'), ApiUsername = "mfsql", ApiPassword = apiPassword },
				QueueSettings = queueSettings
			});
			return application;
		}

		private static DataRow[] Recorded(string procedureName)
		{
			// A refused procedure call gives null, which becomes an empty array so Assert.Empty
			// and Assert.Single still apply.
			return ContextMenuService.ExecuteProcedureWithoutParam(procedureName)?.Rows.Cast<DataRow>().ToArray() ?? new DataRow[0];
		}

		[Fact]
		public void Start_TakesTheConnectionStringFromTheWebApiAndLogsIn()
		{
			var application = Start();

			Assert.Equal(ConnectionString, application.ConnectionString);
			Assert.True(application.IsWebAPI);
			Assert.NotEqual("null", application.RunVaultExtensionMethod("ContextMenu.GetContextMenu", "", 5));
			Assert.Empty(SysErrorLog.lstErrorLogs);
		}

		[Fact]
		public void Start_WithDatabaseDetailsOnly_BuildsTheConnectionStringWithoutLoggingIn()
		{
			var application = new VaultApplication();
			// The password holds '&' and '+', characters with meaning in a query string, and the
			// built string must still equal the one the replacement serves.
			application.StartOperations(new Vault(), new MyConfiguration { ConnectionString = new ConnectionString { ServerName = "localhost", DatabaseName = "MFSQL", Username = "mfsql", Password = "mfsql&db+1" } });

			Assert.Equal(ConnectionString, application.ConnectionString);
			Assert.False(application.IsWebAPI);
			// With database details only, no login is made, so no token is held.
			Assert.Null(ContextMenuService.JWTToken);
			Assert.Empty(SysErrorLog.lstErrorLogs);
		}

		[Fact]
		public void Start_WithAWrongApiPassword_ReportsTheFailedLoginOnTheDashboard()
		{
			Assert.Contains("Web API login failed", Start("wrong").GetDashboardContent());
		}

		[Fact]
		public void Validate_ReportsTheQueueSettingsFindings()
		{
			// Only MaxConcurrency is set, and set out of range, so validation yields exactly this
			// one finding.
			var finding = Assert.Single(new VaultApplication().Validate(new Vault(), new MyConfiguration { QueueSettings = new QueueSettings { MaxConcurrency = 0 } }));
			Assert.Equal(QueueSettings.MaximumQueueConcurrencyLabel, finding.Reference);
		}

		[Fact]
		public void GetContextMenu_ReturnsTheMenuItems()
		{
			var menu = JsonConvert.DeserializeObject<List<FMContextMenu>>(Start().RunVaultExtensionMethod("ContextMenu.GetContextMenu", "", 5));

			// Six items come back, with ActionType 3 appearing twice. Exactly one is marked
			// ISAsync.
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 3 }, menu.Select(item => item.ActionType));
			Assert.Equal("spMFImportInvoices", menu.Single(item => item.ISAsync).Action);
		}

		[Fact]
		public void PerformAction_WebURL_ReturnsTheUrlWithoutCallingTheWebApi()
		{
			var application = Start();

			// An ActionType 2 item is a web URL: its Action comes back unchanged and no process
			// batch is recorded.
			Assert.Equal("https://example.com/mfsql/help", application.RunVaultExtensionMethod("ContextMenu.PerformAction", "{\"ContextMenu\":{\"Id\":2,\"Action\":\"https://example.com/mfsql/help\",\"ActionType\":2}}", 5));
			Assert.Empty(Recorded("spMFGetProcessBatch"));
		}

		[Theory]
		[InlineData("{\"ContextMenu\":{\"Id\":1,\"ActionName\":\"Update all totals\",\"Action\":\"spMFUpdateTotals\",\"ActionType\":1}}", "spMFUpdateTotals", "No object")]
		[InlineData(WithObject, "spMFUpdateCustomer", "object 136-42 version 3 of class 78")]
		public void PerformAction_RunsTheItemInANewProcessBatch(string input, string procedureName, string logText)
		{
			var result = Start().RunVaultExtensionMethod("ContextMenu.PerformAction", input, 5);

			Assert.Contains(procedureName, result);
			var batch = Assert.Single(Recorded("spMFGetProcessBatch"));
			// The user id passed to the extension method, 5, is the batch's UserID.
			Assert.Equal(5L, batch["UserID"]);
			var detail = Assert.Single(Recorded("spMFGetProcessBatchDetail"));
			// The detail must belong to the batch just created. Its log text is "No object" when
			// the request has no ObjectID.
			Assert.Equal(batch["ProcessBatch_ID"], detail["ProcessBatch_ID"]);
			Assert.Equal(procedureName, detail["LogProcedureName"]);
			Assert.Equal(logText, detail["LogText"]);
			Assert.Empty(SysErrorLog.lstErrorLogs);
		}

		[Fact]
		public void PerformAction_Async_QueuesTheItemForTheQueuesHandler()
		{
			var application = Start();

			// The string replace adds ISAsync to WithObject. The call then only queues the item
			// and answers with its ActionName.
			var result = application.RunVaultExtensionMethod("ContextMenu.PerformAction", WithObject.Replace("\"ActionType\":3", "\"ActionType\":3,\"ISAsync\":true"), 5);

			Assert.Equal("Update customer is queued", result);
			// Waiting for the queue to drain lets the handler record its detail before the rows
			// are read.
			Assert.True(application.TaskProcessor.WaitUntilEmpty(TimeSpan.FromSeconds(20)));
			Assert.Equal("object 136-42 version 3 of class 78", Assert.Single(Recorded("spMFGetProcessBatchDetail"))["LogText"]);
			Assert.Empty(SysErrorLog.lstErrorLogs);
		}

		/// <summary>
		/// No settings, or a concurrency of 1, give the sequential queue polled every 1000 ms.
		/// Concurrency 3 with 250 ms gives the concurrent queue.
		/// </summary>
		[Theory]
		[InlineData(null, null, typeof(SequentialTaskProcessor<CustomDirective>), 1, 1000)]
		[InlineData(1, null, typeof(SequentialTaskProcessor<CustomDirective>), 1, 1000)]
		[InlineData(3, "00:00:00.250", typeof(ConcurrentTaskProcessor<CustomDirective>), 3, 250)]
		public void Start_RegistersTheQueueAsConfigured(int? maxConcurrency, string pollInterval, Type processorType, int concurrency, int pollMilliseconds)
		{
			var queueSettings = maxConcurrency == null ? null : new QueueSettings { MaxConcurrency = maxConcurrency, TaskPollIntervalInTimeSpanFormat = pollInterval };

			var processor = Start(queueSettings: queueSettings).TaskProcessor;

			Assert.IsType(processorType, processor);
			Assert.Equal(concurrency, processor.MaxConcurrency);
			Assert.Equal(TimeSpan.FromMilliseconds(pollMilliseconds), processor.PollInterval);
		}

		[Fact]
		public void GetDashboardContent_ShowsTheHelpItemsAndTheErrorsNewestFirst()
		{
			var application = Start();
			// Item 1's action is spMFUpdateTotals, so spMFWrong fails and each call adds an error.
			application.RunVaultExtensionMethod("ContextMenu.PerformAction", "{\"ContextMenu\":{\"Id\":1,\"ActionName\":\"First\",\"Action\":\"spMFWrong\",\"ActionType\":1}}", 5);
			application.RunVaultExtensionMethod("ContextMenu.PerformAction", "{\"ContextMenu\":{\"Id\":1,\"ActionName\":\"Second\",\"Action\":\"spMFWrong\",\"ActionType\":1}}", 5);

			var dashboard = application.GetDashboardContent();

			Assert.Contains("<a href=\"https://example.com/mfsql/queue\">Task queue</a>", dashboard);
			// The range from 0 to the index of "First failed" proves that "Second failed" is
			// present and comes earlier. If "First failed" is missing, its -1 makes the check
			// fail.
			Assert.InRange(dashboard.IndexOf("Second failed"), 0, dashboard.IndexOf("First failed"));
		}
	}
}
