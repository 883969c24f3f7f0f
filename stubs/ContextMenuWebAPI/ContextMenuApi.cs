// A working replacement of the Context Menu Web API: the real server can't be had here. It serves the routes that
// the vault application's ContextMenuService calls and keeps the MFSQL database's tables in memory, seeded from
// WebApiData.json: the context menu, and the process batches and their details that it records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContextMenuWebAPI
{
	public class ContextMenuApi
	{
		public static readonly string DefaultDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApiData.json");

		private readonly HttpListener listener = new HttpListener();

		private readonly JObject data;

		private readonly List<JObject> menu;

		private readonly List<JObject> batches = new List<JObject>();

		private readonly List<JObject> details = new List<JObject>();

		private readonly HashSet<string> tokens = new HashSet<string>();

		public ContextMenuApi(string dataFile)
		{
			data = JObject.Parse(File.ReadAllText(dataFile));
			menu = data["MFContextMenu"].Children<JObject>().ToList();
		}

		/// <summary>
		/// Starts serving at the prefix, such as http://127.0.0.1:5080/.
		/// </summary>
		public void Start(string prefix)
		{
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Respond(context));
			}
		}

		private void Respond(HttpListenerContext context)
		{
			int status;
			object body;
			try
			{
				var request = context.Request;
				var input = new StreamReader(request.InputStream).ReadToEnd();
				lock (menu)
					(status, body) = Route(request.HttpMethod + " " + request.Url.AbsolutePath.Trim('/'), Query(request.RawUrl), input, request.Headers["Authorization"]);
			}
			catch (Exception e)
			{
				(status, body) = (400, e.Message);
			}
			var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The query's parameters, decoded as a web server does ('+' is a space): a connection string keeps its '=' and ';'.
		/// </summary>
		private static Dictionary<string, string> Query(string rawUrl)
		{
			var query = rawUrl.Contains("?") ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : "";
			return query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(pair => pair.Split(new[] { '=' }, 2))
				.ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
		}

		private (int, object) Route(string route, Dictionary<string, string> query, string input, string authorization)
		{
			if (route == "POST api/Account/UserLogin")
			{
				var login = JObject.Parse(input);
				if ((string)login["UserName"] != (string)data["UserName"] || (string)login["Password"] != (string)data["Password"])
					return (401, "Wrong user name or password");
				var token = Guid.NewGuid().ToString("N");
				tokens.Add(token);
				return (200, token);
			}
			if (route == "GET api/ContextMenu/GetConnectionString")
				return (200, (string)data["ConnectionString"]);
			if (authorization == null || !authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
				return (401, "A token from api/Account/UserLogin is required");

			switch (route)
			{
				case "GET api/ContextMenu/GetContextMenu":
				case "GET api/ContextMenu/ExecuteProcedureWithoutParam":
					return RunProcedure(query["ProcedureName"]);
				case "POST api/ContextMenu/GetProcessBatch_Id":
					var actionItems = JObject.Parse(input);
					batches.Add(new JObject
					{
						["ProcessBatch_ID"] = batches.Count + 1,
						["UserID"] = actionItems["CurrentUserId"],
						["ActionName"] = actionItems["ContextMenu"]?["ActionName"],
						["ObjectTypeID"] = actionItems["ObjectTypeID"],
						["ObjectID"] = actionItems["ObjectID"],
					});
					return (200, batches.Count);
				case "GET api/ContextMenu/UpdateContextMenu":
					var row = MenuRow(int.Parse(query["id"]));
					if (row == null)
						return (404, $"No context menu item {query["id"]}");
					row["IsProcessingRunning"] = true;
					row["LastExecutedBy"] = int.Parse(query["CurrentUserID"]);
					return (200, true);
				case "GET api/ContextMenu/PerformAction":
					return PerformAction(int.Parse(query["ID"]), query["Action"], query["connectionString"], int.Parse(query["ProcessBatch_ID"]), null);
				case "POST api/ContextMenu/PerformAction":
					var items = JObject.Parse(input)["ActionItems"];
					var objectText = string.IsNullOrEmpty((string)items["ObjectID"])
						? null
						: $"object {items["ObjectTypeID"]}-{items["ObjectID"]} version {items["Objectver"]} of class {items["ClassID"]}";
					return PerformAction((int)items["ContextMenu"]["Id"], (string)items["ContextMenu"]["Action"], (string)items["ConnectionString"], (int)items["ProcessBatch_Id"], objectText);
				case "POST api/ContextMenu/UpdateProcessBatchDetail":
					var log = JObject.Parse(input);
					return (200, AddDetail((int?)log["ActionItems"]?["ProcessBatch_Id"] ?? 0, (string)log["LogType"], (string)log["LogStatus"], (string)log["Message"] ?? (string)log["LogText"], (string)log["LogProcedureName"], (string)log["LogProcedureStep"]));
			}
			return (404, $"No route {route}");
		}

		private (int, object) RunProcedure(string procedureName)
		{
			switch (procedureName)
			{
				case "spMFGetContextMenu":
					// Only these three procedure names are known to this stub; any other name
					// gives 400. The rows come from in-memory lists rather than from running a
					// stored procedure.
					return (200, menu);
				case "spMFGetProcessBatch":
					return (200, batches);
				case "spMFGetProcessBatchDetail":
					return (200, details);
			}
			return (400, $"Could not find stored procedure '{procedureName}'");
		}

		/// <summary>
		/// Runs the menu item's procedure on the object, if any, and records it in the process batch.
		/// </summary>
		private (int, object) PerformAction(int id, string action, string connectionString, int processBatchId, string objectText)
		{
			var row = MenuRow(id);
			if (row == null || (string)row["Action"] != action)
				return (400, $"Context menu item {id} has no action {action}");
			if (connectionString != (string)data["ConnectionString"])
				return (400, "Cannot open the database with that connection string");

			// No procedure is executed here. The call only checks the item's action and the
			// connection string, adds one detail row and clears the item's running flag.
			AddDetail(processBatchId, "Message", "Success", objectText ?? "No object", action, "PerformAction");
			row["IsProcessingRunning"] = false;
			return (200, $"{row["ActionName"]}: {action} ran on {objectText ?? "no object"} in process batch {processBatchId}");
		}

		private JObject MenuRow(int id)
		{
			return menu.FirstOrDefault(row => (int)row["ID"] == id);
		}

		private int AddDetail(int processBatchId, string logType, string logStatus, string logText, string logProcedureName, string logProcedureStep)
		{
			details.Add(new JObject
			{
				["ProcessBatchDetail_ID"] = details.Count + 1,
				["ProcessBatch_ID"] = processBatchId,
				["LogType"] = logType,
				["LogStatus"] = logStatus,
				["LogText"] = logText,
				["LogProcedureName"] = logProcedureName,
				["LogProcedureStep"] = logProcedureStep,
			});
			return details.Count;
		}
	}
}
