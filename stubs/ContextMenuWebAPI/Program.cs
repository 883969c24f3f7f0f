// A working replacement of the Context Menu Web API: the real server can't be had here.
using System;
using System.Threading;

namespace ContextMenuWebAPI
{
	public static class Program
	{
		/// <summary>
		/// Serves the API at the URL in its argument, such as http://127.0.0.1:5080/, until it is stopped.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 1 || !Uri.TryCreate(args[0], UriKind.Absolute, out Uri url) || !url.IsLoopback)
			{
				Console.Error.WriteLine("usage: ContextMenuWebAPI http://127.0.0.1:<port>/");
				return 2;
			}
			new ContextMenuApi(ContextMenuApi.DefaultDataFile).Start(args[0]);
			Console.WriteLine($"Context Menu Web API replacement listening on {args[0]}");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
