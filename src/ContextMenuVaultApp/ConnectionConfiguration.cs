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
        public string GetConnectionString(MyConfiguration vaultBase)
        {
            string ret = string.Empty;
            try
            {
                if (vaultBase.WebApiDetails != null && !string.IsNullOrEmpty(vaultBase.WebApiDetails.ApiURL))
                {
                    ContextMenuService.ApiUrl = vaultBase.WebApiDetails.ApiURL + (vaultBase.WebApiDetails.ApiURL.EndsWith("/") ? "" : "/");
                    ret = ContextMenuService.GetConnectionString();
                    Logger?.Debug($"Connecting using WebService:{ContextMenuService.ApiUrl}");
                }
                else //IF WebAPI is not mentioned in config
                {
                    ret = "Server=" + vaultBase.ConnectionString.ServerName + ";Database=" + vaultBase.ConnectionString.DatabaseName + ";User Id=" + vaultBase.ConnectionString.Username + ";Password=" + vaultBase.ConnectionString.Password + ";Trusted_Connection=False;";
                    Logger?.Debug($"Connecting using Database, {vaultBase.ConnectionString.DatabaseName}");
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
        public LoginModel GetApiCredentials(MyConfiguration vaultBase)
        {
            try
            {
                LoginModel ret = new LoginModel
                {
                    UserName = vaultBase.WebApiDetails.ApiUsername,
                    Password = vaultBase.WebApiDetails.ApiPassword
                };
                return ret;
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, $"Error:{ex.Message}");
                return null;
            }
        }
    }
}
