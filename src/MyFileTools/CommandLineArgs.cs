using System;

namespace MyFileTools
{
	/// <summary>Arguments of the form "TYPE=value": written to Data/setting.txt and passed to the game client.</summary>
	public static class CommandLineArgs
	{
		public enum Type
		{
			SCREEN_SIZE,
			FULL_SCREEN,
			FACEBOOK_DATA
		}

		public static string Create(Type type, string value)
		{
			return type + "=" + value;
		}

		/// <summary>The value of the argument of that type among the lines, null when absent.</summary>
		public static string Get(Type type, string[] lines)
		{
			return CommandLineArgs.Get(type + "=", lines);
		}

		/// <summary>The same, among the process's own command-line arguments.</summary>
		public static string Get(Type type)
		{
			return CommandLineArgs.Get(type + "=");
		}

		/// <summary>The text after the prefix of the process's first argument that starts with it, null when none does.</summary>
		public static string Get(string prefix)
		{
			return CommandLineArgs.Get(prefix, Environment.GetCommandLineArgs());
		}

		private static string Get(string prefix, string[] lines)
		{
			string line = Array.Find(lines, (string target) => target.StartsWith(prefix, StringComparison.Ordinal));
			return line == null ? null : line.Substring(prefix.Length);
		}
	}
}
