using System;
using System.Net;
using System.Net.Sockets;
using ContextMenuWebAPI;
using ContextMenuWebAPI.Models;

namespace ContextMenuVaultApp.Tests
{
	/// <summary>
	/// Hosts the Web API replacement in-process on a free loopback port, fresh from its seed data for each test.
	/// </summary>
	public abstract class WebApiTestBase : IDisposable
	{
		protected const string ConnectionString = "Server=localhost;Database=MFSQL;User Id=mfsql;Password=mfsql&db+1;Trusted_Connection=False;";

		/// <summary>
		/// xUnit builds a new instance per test, so each test gets an API freshly loaded from the
		/// seed data.
		/// </summary>
		private readonly ContextMenuApi api = new ContextMenuApi(ContextMenuApi.DefaultDataFile);

		protected WebApiTestBase()
		{
			// Port 0 makes the OS pick a free port; the probe is stopped so the API can bind that
			// port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
			probe.Stop();
			api.Start(Url);
			// The service's URL and token are static. Resetting them keeps a token from an earlier
			// test out of this one.
			ContextMenuService.ApiUrl = Url;
			ContextMenuService.JWTToken = null;
		}

		protected string Url { get; }

		protected static void LogIn()
		{
			ContextMenuService.GetToken(new LoginModel { UserName = "mfsql", Password = "context-menu" });
		}

		public void Dispose()
		{
			// xUnit calls Dispose after each test, freeing the port.
			api.Stop();
		}
	}
}
