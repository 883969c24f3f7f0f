/*
 * Checks MyConfiguration and ConnectionConfiguration without any server. The tests cover how a
 * connection string is built from database details, what an empty configuration returns and logs,
 * which queue settings validation rejects, and which queue defaults apply. The assembly attribute
 * turns off parallel test runs, since tests redirect Console.Error and share static state.
 */
using System;
using System.IO;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContextMenuVaultApp.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void GetConnectionString_WithDatabaseDetailsOnly_BuildsItFromThem()
		{
			var configuration = new MyConfiguration
			{
				ConnectionString = new ConnectionString { ServerName = "sql01", DatabaseName = "MFSQL", Username = "mfsql", Password = "secret" }
			};

			// The expected string fixes both the order of the parts and the trailing semicolon:
			// Server, Database, User Id, Password, then Trusted_Connection=False.
			Assert.Equal(
				"Server=sql01;Database=MFSQL;User Id=mfsql;Password=secret;Trusted_Connection=False;",
				new ConnectionConfiguration().GetConnectionString(configuration));
		}

		[Fact]
		public void GetConnectionString_WithNothingConfigured_IsEmptyAndLogsTheError()
		{
			var error = Console.Error;
			var log = new StringWriter();
			// The stub logger writes to standard error, so swapping it for the StringWriter
			// captures the log. The finally block restores it even when the assertion fails.
			Console.SetError(log);
			try
			{
				Assert.Equal(string.Empty, new ConnectionConfiguration().GetConnectionString(new MyConfiguration()));
			}
			finally
			{
				Console.SetError(error);
			}
			// The logged line has the form "level, logger's full type name, colon, message".
			Assert.Contains("Error ContextMenuVaultApp.ConnectionConfiguration: Connection Error", log.ToString());
		}

		/// <summary>
		/// Each row sets one setting and leaves the other null, so exactly one finding is expected.
		/// The concurrency bounds run from 1 to 100 and the interval from 100 ms to 1 minute; the
		/// values just outside, and unparsable text, are rejected.
		/// </summary>
		[Theory]
		[InlineData(0, null, QueueSettings.MaximumQueueConcurrencyLabel)]
		[InlineData(101, null, QueueSettings.MaximumQueueConcurrencyLabel)]
		[InlineData(null, "not a timespan", QueueSettings.QueuePollingIntervalLabel)]
		[InlineData(null, "00:00:00.050", QueueSettings.QueuePollingIntervalLabel)]
		[InlineData(null, "00:01:00.001", QueueSettings.QueuePollingIntervalLabel)]
		public void GetValidationFindings_ReportsEachQueueSettingOutOfRange(int? maxConcurrency, string pollInterval, string reference)
		{
			var configuration = new MyConfiguration { QueueSettings = new QueueSettings { MaxConcurrency = maxConcurrency, TaskPollIntervalInTimeSpanFormat = pollInterval } };

			var finding = Assert.Single(configuration.GetValidationFindings());
			Assert.Equal(ValidationFindingType.Error, finding.Type);
			Assert.Equal(reference, finding.Reference);
		}

		[Fact]
		public void GetValidationFindings_FindsNothingInValidOrMissingQueueSettings()
		{
			Assert.Empty(new MyConfiguration { QueueSettings = new QueueSettings { MaxConcurrency = 100, TaskPollIntervalInTimeSpanFormat = "00:01:00" } }.GetValidationFindings());
			Assert.Empty(new MyConfiguration().GetValidationFindings());
		}

		[Fact]
		public void QueueSettings_DefaultToASequentialQueuePolledEverySecond()
		{
			// The unparsable interval "soon" falls back to the one-second default here, even
			// though validation would report it.
			foreach (var configuration in new[] { new MyConfiguration(), new MyConfiguration { QueueSettings = new QueueSettings { TaskPollIntervalInTimeSpanFormat = "soon" } } })
			{
				Assert.Equal(1, configuration.GetMaxConcurrency());
				Assert.Equal(TimeSpan.FromSeconds(1), configuration.GetTaskPollInterval());
				Assert.False(configuration.IsConcurrentQueueConfigured());
			}
		}
	}
}
