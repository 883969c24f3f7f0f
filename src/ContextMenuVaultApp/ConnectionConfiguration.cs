/*
 * Builds the connection details the app needs from a MyConfiguration. If a web API URL is
 * configured, it stores that URL in the shared static ContextMenuService.ApiUrl and asks that
 * service for the connection string. Otherwise it assembles a database connection string from the
 * configured server, database, user and password. GetApiCredentials copies the configured API user
 * name and password into a LoginModel. Both methods log exceptions and then return an empty string
 * or null instead of throwing.
 */
namespace ContextMenuVaultApp
{
    using ContextMenuWebAPI.Models;
    using MFiles.VAF.Configuration;
    using MFiles.VAF.Configuration.Logging;
    using System;

    public class ConnectionConfiguration
    {
        /// <summary>
        /// The logger
        /// </summary>
        private ILogger Logger { get; } = LogManager.GetLogger(typeof(ConnectionConfiguration));
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString(MyConfiguration configuration)
        {
            string ret = string.Empty;
            try
            {
                // A null WebApiDetails or an empty ApiURL sends control to the database branch.
                if (configuration.WebApiDetails != null && !string.IsNullOrEmpty(configuration.WebApiDetails.ApiURL))
                {
                    ContextMenuService.ApiUrl = configuration.WebApiDetails.ApiURL + (configuration.WebApiDetails.ApiURL.EndsWith("/") ? "" : "/");
                    ret = ContextMenuService.GetConnectionString();
                    Logger?.Debug($"Connecting using WebService:{ContextMenuService.ApiUrl}");
                }
                else //IF WebAPI is not mentioned in config
                {
                    // If the ConnectionString section is null, the resulting exception is caught
                    // below and the method returns an empty string.
                    ret = "Server=" + configuration.ConnectionString.ServerName + ";Database=" + configuration.ConnectionString.DatabaseName + ";User Id=" + configuration.ConnectionString.Username + ";Password=" + configuration.ConnectionString.Password + ";Trusted_Connection=False;";
                    Logger?.Debug($"Connecting using Database, {configuration.ConnectionString.DatabaseName}");
                }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, $"Connection Error:{ex.Message}");
            }

            return ret;
        }

        /// <summary>
        /// Gets the API credentials.
        /// </summary>
        /// <returns></returns>
        public LoginModel GetApiCredentials(MyConfiguration configuration)
        {
            try
            {
                // If WebApiDetails is null, reading its members throws, and the catch below
                // returns null.
                return new LoginModel
                {
                    UserName = configuration.WebApiDetails.ApiUsername,
                    Password = configuration.WebApiDetails.ApiPassword
                };
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, $"Error:{ex.Message}");
                return null;
            }
        }
    }
}
