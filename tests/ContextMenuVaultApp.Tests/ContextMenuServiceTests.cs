/*
 * Calls the static ContextMenuService against the Web API replacement from WebApiTestBase. The
 * tests check the value each call returns when the API refuses it, whether a menu update reports
 * success, and that a recorded batch detail comes back through a procedure call.
 */
using System.Linq;
using ContextMenuWebAPI.Models;
using Xunit;

namespace ContextMenuVaultApp.Tests
{
	public class ContextMenuServiceTests : WebApiTestBase
	{
		[Fact]
		public void Calls_ReturnTheirFailureValues_WhenTheWebApiRefusesThem()
		{
			Assert.Null(ContextMenuService.GetToken(new LoginModel { UserName = "mfsql", Password = "wrong" }));
			// Without a token the API answers 401, which this call turns into 0.
			Assert.Equal(0, ContextMenuService.GetProcessBatch_Id(new ActionItems()));

			LogIn();
			Assert.Null(ContextMenuService.GetContextMenu("spMFNoSuchProcedure"));
			Assert.Null(ContextMenuService.PerformAction("spMFUpdateCustomer", ConnectionString, 1, 1));
			var actionItems = new ActionItems { ConnectionString = ConnectionString, ContextMenu = { Id = 3, Action = "spMFUpdateTotals" } };
			Assert.Equal(string.Empty, ContextMenuService.PerformAction(actionItems, new TaskDetailLog()));
		}

		[Fact]
		public void UpdateContextMenu_ReturnsWhetherTheWebApiUpdatedTheItem()
		{
			LogIn();
			Assert.True(ContextMenuService.UpdateContextMenu(5, 1));
			// Menu item 99 does not exist, so the API answers 404 and the call gives false.
			Assert.False(ContextMenuService.UpdateContextMenu(5, 99));
		}

		[Fact]
		public void ExecuteProcedureWithoutParam_ReturnsTheBatchDetailsRecordedBefore()
		{
			LogIn();
			ContextMenuService.UpdateProcessBatchDetail(new TaskDetailLog { ActionItems = new ActionItems { ProcessBatch_Id = 7 }, LogType = "Error", LogStatus = "Failed", Message = "Timeout", LogProcedureName = "spMFImportInvoices" });

			var row = ContextMenuService.ExecuteProcedureWithoutParam("spMFGetProcessBatchDetail").Rows.Cast<System.Data.DataRow>().Single();
			// The integer column comes back as a long, hence 7L. LogText holds the Message that
			// was sent.
			Assert.Equal(7L, row["ProcessBatch_ID"]);
			Assert.Equal("Timeout", row["LogText"]);
			Assert.Equal("spMFImportInvoices", row["LogProcedureName"]);
		}
	}
}
