// Stand-in for M-Files' VAF application base (MFiles.VAF): only the members that the vault application and the host
// example call, written from those callers. It does M-Files Server's part: it hands over the vault and the
// configuration, starts the application, calls its extension methods, validates and gets the dashboard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Configuration.Logging.NLog;
using MFilesAPI;

namespace MFiles.VAF
{
	/// <summary>
	/// Marks a method that M-Files clients call by its identifier.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class VaultExtensionMethodAttribute : Attribute
	{
		public VaultExtensionMethodAttribute(string methodIdentifier)
		{
			MethodIdentifier = methodIdentifier;
		}

		public string MethodIdentifier { get; }
	}

	/// <summary>
	/// What an extension method is called with.
	/// </summary>
	public class EventHandlerEnvironment
	{
		public Vault Vault { get; set; }

		public string Input { get; set; }

		public int CurrentUserID { get; set; }
	}

	/// <summary>
	/// The base of a vault application with a configuration.
	/// </summary>
	public abstract class ConfigurableVaultApplicationBase<TSecureConfiguration>
		where TSecureConfiguration : class, new()
	{
		public Vault PermanentVault { get; private set; }

		public TSecureConfiguration Configuration { get; private set; }

		/// <summary>
		/// The log manager that logging starts with.
		/// </summary>
		protected virtual NLogLogManager GetLogManager()
		{
			return new NLogLogManager();
		}

		protected virtual void StartApplication()
		{
		}

		protected virtual IEnumerable<ValidationFinding> CustomValidation(Vault vault, TSecureConfiguration config)
		{
			return Enumerable.Empty<ValidationFinding>();
		}

		public virtual string GetDashboardContent()
		{
			return string.Empty;
		}

		/// <summary>
		/// Starts logging, hands over the vault and the configuration, and starts the application.
		/// </summary>
		public void StartOperations(Vault vault, TSecureConfiguration configuration)
		{
			LogManager.Initialize(GetLogManager());
			PermanentVault = vault;
			Configuration = configuration;
			StartApplication();
		}

		public IEnumerable<ValidationFinding> Validate(Vault vault, TSecureConfiguration configuration)
		{
			return CustomValidation(vault, configuration);
		}

		/// <summary>
		/// Calls the extension method with this identifier, as the user, and returns its output.
		/// </summary>
		public string RunVaultExtensionMethod(string methodIdentifier, string input, int currentUserId)
		{
			var method = GetType()
				.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.GetCustomAttribute<VaultExtensionMethodAttribute>()?.MethodIdentifier == methodIdentifier);
			if (method == null)
				throw new ArgumentException($"No vault extension method {methodIdentifier}");

			var environment = new EventHandlerEnvironment { Vault = PermanentVault, Input = input, CurrentUserID = currentUserId };
			try
			{
				return (string)method.Invoke(this, new object[] { environment });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}
}
