/*
 * Wraps a Web API behind static methods that send synchronous HTTP calls to run context-menu
 * actions, read context-menu and procedure data, and record process-batch details. Every call
 * builds its request through CallApi, which joins the shared ApiUrl with a relative path and adds
 * the JWTToken held in static state as a bearer header. GetToken must succeed first, because only
 * it sets JWTToken from the login reply. Each method blocks until the reply arrives and reads the
 * body as JSON. On failure a method logs and returns null, 0 or false instead of throwing.
 */
using MFiles.VAF.Configuration.Logging;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;


namespace ContextMenuVaultApp
{
    /// <summary>
    /// All members are static, so every instance and caller in the process shares the same ApiUrl,
    /// token and HTTP client.
    /// </summary>
    public class ContextMenuService
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(ContextMenuService));
        /// <summary>
        /// A single client is reused for every call. Headers are set on each request message, so
        /// the client's own defaults are never changed.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public ContextMenuService()
        {

        }
        /// <summary>
        /// CallApi prepends this to each relative path by plain concatenation, so it must end with
        /// "/" for "api/..." to join correctly.
        /// </summary>
        public static string ApiUrl { get; set; }

        /// <summary>
        /// Set only by a successful GetToken and read by CallApi for every later request. A failed
        /// login leaves the previous value in place.
        /// </summary>
        public static string JWTToken { get; set; }

        /// <summary>
        /// Posts the login model as JSON and keeps the returned token for all later calls. Returns
        /// null on a non-success status or on any exception.
        /// </summary>
        public static string GetToken(ContextMenuWebAPI.Models.LoginModel loginModel)
        {

            try
            {
                var request = CallApi("Post", "api/Account/UserLogin");
                request.Content = new StringContent(JsonConvert.SerializeObject(loginModel), Encoding.UTF8, "application/json");

                // GetAwaiter().GetResult() blocks the calling thread until the reply arrives and
                // rethrows the original exception rather than an AggregateException.
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is a JSON string literal, so deserializing strips the quotes: a
                    // body of "\"abc\"" gives abc.
                    JWTToken = JsonConvert.DeserializeObject<string>(content);
                    logger?.Debug($"Web API UserLogin performed successfully");
                    return JWTToken;
                }
                else
                {
                    logger?.Error($"GetToken, error message:{response.Content.ReadAsStringAsync().Result} {response.StatusCode},{response.ReasonPhrase}");
                    return null;
                }

            }
            catch (Exception e)
            {
                logger?.Error($"GetToken, error message:{e.Message}");
                return null;
            }

        }
        /// <summary>
        /// Sends the action, connection string and IDs as query parameters. Returns the decoded
        /// string reply, or null on a non-success status or an exception, including a null Action.
        /// </summary>
        public static string PerformAction(string Action, string connectionString, int ID, int processBatch_Id)
        {
            try
            {
                // Action is trimmed and escaped and the connection string is escaped, so
                // characters such as & or = cannot split the query.
                var request = CallApi("Get", $"api/ContextMenu/PerformAction?Action={Uri.EscapeDataString(Action.Trim())}&connectionString={Uri.EscapeDataString(connectionString)}&ID={ID.ToString()}&ProcessBatch_ID={processBatch_Id.ToString()}");
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    logger?.Debug($"Web API PerformAction performed successfully: {Action}, ID: {ID}, processBatch_Id: {processBatch_Id}");
                    return JsonConvert.DeserializeObject<string>(content);
                }
                else
                {
                    logger?.Error($"Web API PerformAction, error message: {response.StatusCode},{response.ReasonPhrase}, Action:{Action},Id: {ID},processBatch_Id: {processBatch_Id} ");
                    return null;
                }

            }
            catch (Exception e)
            {
                logger?.Error(e, $"Error:{e.Message}");
                return null;
            }

        }

        /// <summary>
        /// Returns true only for a success status. Any other outcome ends in the catch and gives
        /// false.
        /// </summary>
        public static bool UpdateContextMenu(int CurrentUserID, int ID)
        {
            try
            {

                var request = CallApi("Get", $"api/ContextMenu/UpdateContextMenu?CurrentUserID={CurrentUserID.ToString()}&id={ID.ToString()}");

                var response = client.SendAsync(request).GetAwaiter().GetResult();
                // Throws HttpRequestException on a non-2xx status, which the catch below turns
                // into false.
                response.EnsureSuccessStatusCode();
                logger?.Debug($"Web API UpdateContextMenu performed successfully for ID: {ID} by UserID: {CurrentUserID}");
                return true;
            }
            catch (Exception e)
            {
                logger?.Error(e, $"Error:{e.Message}");
                return false;
            }

        }

        /// <summary>
        /// Attaches the action items to the log object and posts that log as the request body. The
        /// caller sees string.Empty for a non-success status and null when an exception was thrown.
        /// </summary>
        public static string PerformAction(ActionItems actionItems, TaskDetailLog taskDetailLog)
        {
            try
            {
                // Assigned before serializing so that the posted JSON carries the action items
                // inside the log.
                taskDetailLog.ActionItems = actionItems;
                var request = CallApi("POST", "api/ContextMenu/PerformAction");
                request.Content = new StringContent(JsonConvert.SerializeObject(taskDetailLog), Encoding.UTF8, "application/json");
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    logger?.Info($"Web API Call PerformAction performed successfully: {actionItems.ContextMenu.Action}, ObjectID: {actionItems.ObjectID}, ObjectType: {actionItems.ObjectTypeID}, ObjecyVer: {actionItems.Objectver}, ID: {actionItems.ContextMenu.Id}, ClassID: {actionItems.ClassID}, processBatch_Id: {actionItems.ProcessBatch_Id}");
                    return JsonConvert.DeserializeObject<string>(content);
                }
                else
                {
                    logger?.Error($"PerformAction with Web API, error message: {response.StatusCode},{response.ReasonPhrase}");
                    return string.Empty;
                }

            }
            catch (Exception e)
            {
                // Fills the log with error details and posts it through UpdateProcessBatchDetail.
                // That method catches its own errors, so the post itself does not throw here.
                logger?.Error(e, $"PerformAction with Web API Error:{e.Message}");
                taskDetailLog.LogType = "CM Action Error";
                taskDetailLog.LogStatus = "Error";
                taskDetailLog.Exception = e;
                taskDetailLog.Message = $"PerformAction: Action:{actionItems.ContextMenu.Action}, ObjectID:{actionItems.ObjectID}, ObjectType:{actionItems.ObjectTypeID}, Objectver:{actionItems.Objectver}, ID:{actionItems.ContextMenu.Id}, ClassID:{actionItems.ClassID}, ProcessBatch_Id:{actionItems.ProcessBatch_Id}";
                taskDetailLog.FunctionName = "PerformAction";
                taskDetailLog.StartTime = DateTime.Now;
                taskDetailLog.ActionItems = actionItems;
                taskDetailLog.Task = new Task() { TaskID = "", TaskType = "", TaskQueue = "" };
                taskDetailLog.LogProcedureName = actionItems.ContextMenu.Action;
                taskDetailLog.LogProcedureStep = "PerformAction";
                // This overwrites the context message built above, so the stored Message is the
                // exception text.
                taskDetailLog.Message = e.Message;
                UpdateProcessBatchDetail(taskDetailLog);
                return null;
            }

        }

        /// <summary>
        /// Returns the table built from the JSON reply. An empty table and a failed call both give
        /// null.
        /// </summary>
        public static DataTable GetContextMenu(string ProcName)
        {
            try
            {
                var request = CallApi("Get", $"api/ContextMenu/GetContextMenu?ProcedureName={ProcName.Trim()}");
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    var dataTable = JsonConvert.DeserializeObject<DataTable>(content);
                    // JSON such as [] deserializes to a table with no rows, which is treated the
                    // same as no data.
                    if (dataTable == null || dataTable.Rows.Count == 0)
                    {
                        logger?.Error($"Web API GetContextMenu, error message: No data returned for ProcedureName: {ProcName}");
                        return null;
                    }
                    logger?.Debug($"GetContextMenu with Web API, ProcedureName: {ProcName}, Rows: {dataTable.Rows.Count}");
                    return dataTable;
                }
                else
                {
                    logger?.Error($"Web API GetContextMenu, error message: {response.StatusCode},{response.ReasonPhrase}, ProcedureName: {ProcName}");
                    return null;
                }

            }
            catch (Exception e)
            {
                logger.Error(e, $"Error:{e.Message}");
                return null;
            }

        }


        /// <summary>
        /// Builds, but does not send, a request with a JSON Accept header and the current bearer
        /// token.
        /// </summary>
        public static HttpRequestMessage CallApi(string method, string requestUri)
        {
            // Only the exact string "Get" selects GET. Any other value, such as "Post", "POST" or
            // "GET", produces POST.
            HttpMethod httpMethod = method == "Get" ? HttpMethod.Get : HttpMethod.Post;
            var request = new HttpRequestMessage(httpMethod, ApiUrl + requestUri);
            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JWTToken);
            // Only the part before "?" is logged, so query values such as the connection string
            // stay out of the debug log.
            logger?.Debug($"Calling API: {(ApiUrl + requestUri).Split('?')[0]} with method: {method}");
            return request;

        }

        /// <summary>
        /// Returns the connection string that the API sends back as a JSON string, or null on
        /// failure.
        /// </summary>
        public static string GetConnectionString()
        {
            try
            {
                var request = CallApi("Get", "api/ContextMenu/GetConnectionString");
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var connectionString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    logger?.Debug($"GetConnectionString with Web API performed successfully");
                    return JsonConvert.DeserializeObject<string>(connectionString);
                }
                else
                {
                    logger?.Error($"GetConnectionString with Web API, error message: {response.StatusCode},{response.ReasonPhrase}");
                    return null;
                }

            }
            catch (Exception e)
            {
                logger?.Error(e, $"GetConnectionString with Web API Error:{e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Posts the action items and reads an integer batch ID. A result of 0 is returned on every
        /// failure path.
        /// </summary>
        public static int GetProcessBatch_Id(ActionItems objActionItem)
        {
            try
            {

                var request = CallApi("POST", "api/ContextMenu/GetProcessBatch_Id");
                request.Content = new StringContent(JsonConvert.SerializeObject(objActionItem), Encoding.UTF8, "application/json");

                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var ID = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    logger?.Debug($"GetProcessBatch_Id with Web API, ID: {ID}");
                    // A body such as 42 gives 42. A body that is not an integer throws and lands
                    // in the catch, which returns 0.
                    return JsonConvert.DeserializeObject<int>(ID);
                }
                else
                {
                    logger?.Error($"GetProcessBatch_Id with Web API, error message: {response.StatusCode},{response.ReasonPhrase}");
                    return 0;
                }

            }
            catch (Exception e)
            {
                logger?.Error(e, $"Error:{e.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Posts the whole log as JSON and returns the integer in the reply. A result of 0 means
        /// the status was not a success or an exception occurred.
        /// </summary>
        public static int UpdateProcessBatchDetail(TaskDetailLog jobLog)
        {
            try
            {

                var request = CallApi("POST", "api/ContextMenu/UpdateProcessBatchDetail/");
                request.Content = new StringContent(JsonConvert.SerializeObject(jobLog), Encoding.UTF8, "application/json");

                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    logger?.Debug($"UpdateProcessBatchDetail with Web API, content: {content}");
                    return JsonConvert.DeserializeObject<int>(content);
                }
                else
                {
                    logger?.Error($"UpdateProcessBatchDetail with Web API, error message: {response.StatusCode},{response.ReasonPhrase}");
                    return 0;
                }

            }
            catch (Exception e)
            {
                logger?.Error(e, $"UpdateProcessBatchDetail with Web API Error:{e.Message}");
                return 0;
            }

        }

        /// <summary>
        /// Works like GetContextMenu against another endpoint. A reply with no rows is logged as an
        /// error and returns null.
        /// </summary>
        public static DataTable ExecuteProcedureWithoutParam(string ProcName)
        {
            try
            {
                var request = CallApi("Get", $"api/ContextMenu/ExecuteProcedureWithoutParam?ProcedureName={ProcName.Trim()}");
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    var dataTable = JsonConvert.DeserializeObject<DataTable>(content);
                    if (dataTable == null || dataTable.Rows.Count == 0)
                    {
                        logger?.Error($"Context menu services, ExecuteProcedureWithoutParam: No data returned for ProcedureName: {ProcName}");
                        return null;
                    }
                    logger?.Debug($"ExecuteProcedureWithoutParam with Web API, ProcedureName: {ProcName}, Rows: {dataTable.Rows.Count}");
                    return dataTable;
                }
                else
                {
                    logger?.Error($"Context menu services, ExecuteProcedureWithoutParam: error message: {response.StatusCode},{response.ReasonPhrase}, ProcedureName: {ProcName}");
                    return null;
                }
            }
            catch (Exception e)
            {
                logger?.Error(e, $"ExecuteProcedureWithoutParam with Web API Error:{e.Message}");
                return null;
            }

        }


    }
}
