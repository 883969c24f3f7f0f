// The host example: does M-Files Server's part for the vault application, and no more.
using System;
using System.IO;
using System.Linq;
using ContextMenuVaultApp;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;

namespace ContextMenuHost
{
	public static class Program
	{
		/// <summary>
		/// Validates the configuration file in its argument and starts the application with it, then runs each line of
		/// standard input, "user id, extension method, input JSON", and prints what the method returns. At the end of
		/// the input it waits for the queue and prints the dashboard.
		/// </summary>
		public static int Main(string[] args)
		{
			var configuration = JsonConvert.DeserializeObject<MyConfiguration>(File.ReadAllText(args[0]));
			var vault = new Vault();
			var application = new VaultApplication();
			var findings = application.Validate(vault, configuration).ToList();
			foreach (var finding in findings)
				Console.WriteLine($"{finding.Type} {finding.Reference}: {finding.Message}");
			if (findings.Any(finding => finding.Type == ValidationFindingType.Error))
				return 1;

			application.StartOperations(vault, configuration);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var request = line.Split(new[] { ' ' }, 3);
				if (request.Length > 1)
					Console.WriteLine(application.RunVaultExtensionMethod(request[1], request.Length > 2 ? request[2] : "", int.Parse(request[0])));
			}
			application.TaskProcessor.WaitUntilEmpty(TimeSpan.FromMinutes(1));
			Console.WriteLine(application.GetDashboardContent());
			return 0;
		}
	}
}
