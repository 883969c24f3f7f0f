/*
 * Wraps a context-menu web API in blocking static calls. Each method builds a request with
 * CallApi, sends it through one shared HttpClient, and turns the response body into a string, int,
 * bool or DataTable. ApiUrl must be set first, and GetToken (or GetConnectionString, which calls
 * it) must succeed before the other calls, because it stores the JWT in the static JWTToken that
 * CallApi puts into every Authorization header. On a non-success status or any exception, each
 * method except CallApi logs a warning or error on a background task and returns null, 0 or false
 * instead of throwing.
 */
using ContextMenuWebAPI.Models;
using Evsariavault;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Evsaria.VaultApplications.Logging.CustomLogging.WebAPI;
using MFiles;

namespace ContextMenuVaultApp.src
{
    /// <summary>
    /// All state is static, so every caller in the process shares one client, one base URL and one
    /// token.
    /// </summary>
    public class ContextMenuService
    {
        #region Global Variables
        /// <summary>
        /// One client is reused for every request; headers are set on each HttpRequestMessage
        /// rather than on the client's defaults.
        /// </summary>
        private static HttpClient client = new HttpClient();

        /// <summary>
        /// CallApi prefixes this to each relative path by plain concatenation, so it needs a
        /// trailing slash because every path passed in starts with "api/".
        /// </summary>
        public static string ApiUrl { get; set; }
        /// <summary>
        /// Only a successful GetToken sets this. Until then, CallApi passes null as the Bearer
        /// value, and a failed GetToken leaves the previous token in place.
        /// </summary>
        public static string JWTToken { get; set; }

        /// <summary>
        /// Shared by all methods: each failure path replaces it with a fresh LoggerModel before
        /// handing it to the logger.
        /// </summary>
        private static LoggerModel objLogModel = null;
        #endregion
        #region User Token Security Mechanism
        /// <summary>
        /// Token Security Mechanism
        /// Used for getting token from web Api
        /// </summary>
        /// <returns></returns>
        public static string GetToken(LoginModel loginModel)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            // Posts the login model as JSON. A success body is a JSON string holding the token,
            // which is stored in JWTToken for all later requests and also returned.
            try
            {

                // CallApi reads JWTToken while building this request, so the login call itself
                // carries whatever token was stored before.
                var request = CallApi("Post", "api/Account/UserLogin");
                request.Content = new StringContent(JsonConvert.SerializeObject(loginModel),
                                                    Encoding.UTF8,
                                                    "application/json");
                // Blocks the calling thread until the response arrives; every call in this class
                // uses the same GetAwaiter().GetResult() pattern.
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    // The body is read only after the status check, so a failed login never
                    // changes JWTToken.
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body must be a quoted JSON string: a body of "abc" in quotes yields abc.
                    // A body the deserializer rejects ends in the catch and returns null.
                    JWTToken = JsonConvert.DeserializeObject<string>(s);
                    return JWTToken;
                }
                else
                {
                    // The error body, status code and reason phrase go into a warning, and the
                    // caller sees only null.
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetStoredProcedureNameByContextMenuID";
                    objLogModel.Message = String.Format("Context menu services, error message:{0} {1},{2}", response.Content.ReadAsStringAsync().Result, response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    // Logging runs on a thread-pool task that is not awaited, so the method
                    // returns before the entry is written.
                    Task.Run(() => { objLog.Log(objLogModel); });
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building, sending, reading or deserializing all end here and are
                // logged as errors with the exception attached.
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetToken";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return null;
            }
        }

        /// <summary>
        /// Get stored procedure name based on Context menu id
        /// </summary>
        /// <param name="ActionName"></param>
        /// <param name="ActionType"></param>
        /// <returns></returns>
        public static string GetStoredProcedureNameByContextMenuID(string ActionName, int ActionType)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // ActionName and ActionType become path segments. ActionName is trimmed but not
                // escaped, and a null ActionName throws here and takes the catch path. Example: "
                // Approve " and 2 give .../GetStoredProcedureNameByContextMenuID/Approve/2.
                var request = CallApi("Get", "api/ContextMenu/GetStoredProcedureNameByContextMenuID/" + ActionName.Trim() + "/" + ActionType.ToString());
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // A success body is a JSON string holding the procedure name.
                    var obj = JsonConvert.DeserializeObject<string>(s);
                    return obj;
                }
                else
                {

                    // The warning records the inputs, so a failed lookup can be matched to the
                    // action and type that asked for it.
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetStoredProcedureNameByContextMenuID";
                    objLogModel.Message = String.Format("Context menu services, error message: {0},{1}, ActionName: {2}, ActionType: {3}", response.StatusCode, response.ReasonPhrase, ActionName, ActionType);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    // Null marks failure for both the warning and exception paths; no exception
                    // reaches the caller.
                    return null;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetStoredProcedureNameByContextMenuID";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return null;
            }
        }
        /// <summary>
        /// method is used for getting context menu id
        /// </summary>
        /// <param name="ActionName"></param>
        /// <param name="ActionType"></param>
        /// <returns></returns>
        public static int GetContextMenuID(string ActionName, int ActionType)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // Same path layout as the procedure-name lookup: the trimmed action name, then the
                // type number.
                var request = CallApi("Get", "api/ContextMenu/GetContextMenuID/" + ActionName.Trim() + "/" + ActionType.ToString());
                // A timeout or connection failure surfaces as an exception here and takes the
                // catch path.
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is converted as plain text, not as JSON. A body of 42 gives 42,
                    // while a quoted or non-numeric body throws, and the method returns 0.
                    var obj = Convert.ToInt32(s);
                    return obj;
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetContextMenuID";
                    objLogModel.Message = String.Format("Context menu services, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    // 0 is the failure result for both the warning and exception paths.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetContextMenuID";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return 0;
            }
        }
        /// <summary>
        /// Perform action based on parameters
        /// </summary>
        /// <param name="Action"></param>
        /// <param name="ID"></param>
        /// <param name="processBatch_Id"></param>
        /// <returns></returns>
        public static string PerformAction(string Action, int ID, int processBatch_Id)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // Unlike the two lookups above, the values go into the query string. ActionName
                // comes last and is trimmed but not URL-encoded, and a null Action throws and
                // returns null.
                var request = CallApi("Get", "api/ContextMenu/PerformAction?ID=" + ID.ToString() + "&ProcessBatch_ID=" + processBatch_Id.ToString() + "&ActionName=" + Action.Trim());
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The action's result comes back as a JSON string and is returned decoded.
                    var obj = JsonConvert.DeserializeObject<string>(s);
                    return obj;
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "UpdateContextMenu";
                    objLogModel.Message = String.Format("Context menu services, error message: {0},{1}, Action:{2},Id: {3},processBatch_Id: {4} ", response.StatusCode, response.ReasonPhrase, Action, ID, processBatch_Id);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    return null;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "PerformAction";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return null;
            }
        }
        /// <summary>
        /// Used for updating context menu api status
        /// </summary>
        /// <param name="CurrentUserID"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static bool UpdateContextMenu(int CurrentUserID, int ID)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // The user ID and the record ID go into the query string of a GET request.
                var request = CallApi("Get", "api/ContextMenu/UpdateContextMenu?CurrentUserID=" + CurrentUserID.ToString() + "&id=" + ID.ToString());
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is read as plain text. "true" or "false" in any letter case
                    // converts; anything else, including a quoted value, throws and leads to
                    // false.
                    var obj = Convert.ToBoolean(s);
                    return obj;
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "UpdateContextMenu";
                    objLogModel.Message = String.Format("Context menu services, error message: {0},{1}, CurrentUserId: {2}, ID:{3}", response.StatusCode, response.ReasonPhrase, CurrentUserID, ID);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    // False comes back both when the API answers false and when the call fails;
                    // only the log tells them apart.
                    return false;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "UpdateContextMenu";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return false;
            }
        }
        /// <summary>
        /// Perform action 
        /// Custom for PDF Generation
        /// </summary>
        /// <param name="Action"></param>
        /// <param name="ID"></param>
        /// <param name="processBatch_Id"></param>
        /// <returns></returns>
        public static string PerformAction(string Action, int ObjectID, int ObjectType, int ObjecyVer, int ID, int ClassID, int processBatch_Id)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            // This overload sends the object ID, type, version and class along with the action,
            // record ID and batch ID, all as query parameters of PerformActionClassID.
            try
            {
                // Each number is converted with ToString and appended in a fixed order; only
                // Action is trimmed, and a null Action throws into the catch.
                var request = CallApi("Get", "api/ContextMenu/PerformActionClassID?ActionName=" + Action.Trim() + "&ObjectID=" + ObjectID.ToString() + "&ObjectType=" + ObjectType.ToString() + "&ObjecyVer=" + ObjecyVer.ToString() + "&ID=" + ID.ToString() + "&ClassID=" + ClassID.ToString() + "&processBatch_Id=" + processBatch_Id.ToString());
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // As in the shorter overload, the result is a JSON string returned decoded.
                    var obj = JsonConvert.DeserializeObject<string>(s);
                    return obj;
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "PerformAction";
                    objLogModel.Message = String.Format("Context menu services,Perform Action, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    return null;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "PerformAction";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return null;
            }
        }
        /// <summary>
        /// GetContextMenu
        /// Used for getting datatable
        /// </summary>
        /// <param name="ProcName"></param>
        /// <returns></returns>
        public static DataTable GetContextMenu(string ProcName)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // ProcName is trimmed and sent as ProcedureName; a null ProcName throws and the
                // method returns null.
                var request = CallApi("Get", "api/ContextMenu/GetContextMenu?ProcedureName=" + ProcName.Trim());
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // Json.NET's DataTable converter expects a JSON array of row objects and names
                    // the columns after their properties.
                    var obj = JsonConvert.DeserializeObject<DataTable>(s);
                    return obj;
                }

                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetContextMenu";
                    objLogModel.Message = String.Format("Context menu services, get context menu, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    return null;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetContextMenu";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return null;
            }
        }
        /// <summary>
        /// Get Process Status API Call
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static bool GetProcessStatus(int ID, out string userName)
        {
            // Cleared first, so paths that fail before the body is read leave the out parameter as
            // an empty string.
            userName = string.Empty;
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                var request = CallApi("Get", "api/ContextMenu/GetProcessStatus?ID=" + ID.ToString());
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is parsed without a fixed type, and UserName and Status are read as
                    // dynamic members. For example, {"UserName":"u","Status":true} sets userName
                    // to u and returns true.
                    dynamic json = JsonConvert.DeserializeObject(s);
                    userName = json.UserName;
                    return Convert.ToBoolean(json.Status);
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetProcessStatus";
                    objLogModel.Message = String.Format("Context menu services, get process status, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    // False comes back both when Status is false and when the call fails; only the
                    // log tells them apart.
                    return false;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetProcessStatus";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return false;
            }
        }
        /// <summary>
        /// Calling api method
        /// </summary>
        /// <param name="method"></param>
        /// <param name="requestUri"></param>
        /// <returns></returns>
        public static HttpRequestMessage CallApi(string method, string requestUri)
        {

            // Only the exact string "Get" maps to GET. Any other value, including "GET" or "POST"
            // in capitals, makes a POST request.
            var httpMethod = method == "Get" ? HttpMethod.Get : HttpMethod.Post;
            // The address is ApiUrl and the relative path joined as text, with no separator added.
            var request = new HttpRequestMessage(httpMethod, ApiUrl + requestUri);
            // Each request asks for a JSON response, replacing any Accept values already on the
            // message.
            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The token is read when the request is built, so a request built before GetToken
            // succeeds keeps the old or null token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JWTToken);
            return request;
        }

        /// <summary>
        /// Get connection string from web api
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString(LoginModel login)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // The returned token is not passed on. The call matters because GetToken stores
                // the token in JWTToken, which CallApi reads on the next line. If login fails, the
                // request below goes out with the previous token, or none.
                var token = GetToken(login);

                var request = CallApi("Get", "api/ContextMenu/GetConnectionString");

                // Like the other calls, this blocks until the response arrives, and any network
                // failure lands in the catch.
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The connection string arrives as a JSON string and is returned decoded.
                    var objValue = JsonConvert.DeserializeObject<string>(s);
                    return objValue;
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetConnectionString";
                    objLogModel.Message = String.Format("Context menu services, get web api connection string, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    return null;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetConnectionString";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });

                return null;
            }
        }

        /// <summary>
        /// Get ProcessBatch_Id 
        /// </summary>
        /// <returns></returns>
        public int GetProcessBatch_Id()
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            // This is an instance method, unlike the rest, so callers need a ContextMenuService
            // object even though only static members are used; 0 marks failure.
            try
            {
                var request = CallApi("Get", "api/ContextMenu/GetProcessBatch_Id");

                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // This goes through Json.NET, unlike GetContextMenuID, so the body must be a
                    // JSON number: a body of 17 gives 17.
                    var objValue = JsonConvert.DeserializeObject<int>(s);
                    return objValue;
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "GetProcessBatch_Id";
                    objLogModel.Message = String.Format("Context menu services, get process batch id, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                    return 0;
                }
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetProcessBatch_Id";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return 0;
            }
        }
        /// <summary>
        /// UpdateProcessBatchDetail 
        /// </summary>
        /// <returns></returns>
        public static bool UpdateProcessBatchDetail(ProcessBatchDetailLog objProcessLog)
        {
            //Logger context menu web api response.
            VaultApplication objLog = new VaultApplication();
            try
            {
                // "POST" is not the exact string "Get", so CallApi builds a POST request.
                var request = CallApi("POST", "api/ContextMenu/UpdateProcessBatchDetail");
                // The whole ProcessBatchDetailLog, including ConnectionString and StartTime,
                // becomes the JSON body, with property names as declared.
                request.Content = new StringContent(JsonConvert.SerializeObject(objProcessLog), Encoding.UTF8, "application/json");
                HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
                else
                {
                    objLogModel = new LoggerModel();
                    objLogModel.FunctionName = "UpdateProcessBatchDetail";
                    objLogModel.Message = String.Format("Context menu services, UpdateProcessBatchDetail, error message: {0},{1}", response.StatusCode, response.ReasonPhrase);
                    objLogModel.LogType = LogType.WARNING;
                    Task.Run(() => { objLog.Log(objLogModel); });
                }
                // The result is the status code's success flag, true for 200 to 299. A false
                // result also has a warning logged above.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                objLogModel = new LoggerModel();
                objLogModel.FunctionName = "GetProcessStatus";
                objLogModel.Exception = ex;
                objLogModel.Message = "Context menu services exception: " + ex.Message;
                objLogModel.LogType = LogType.ERROR;
                Task.Run(() => { objLog.Log(objLogModel); });
                return false;
            }
        }
        #endregion
    }
}
