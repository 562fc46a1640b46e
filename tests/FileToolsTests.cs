/*
 * Drives FileManager's coroutines to their end synchronously through Run, with no player loop, and
 * checks their callbacks and the files they leave in fresh temporary folders. It then checks that
 * CommandLineArgs.Get finds what Create wrote. Each file test uses a new GUID-named folder, so
 * runs never share files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MyFileTools;
using Xunit;

// The engine stand-in, CheckUpdateManager and ResourceManager keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FileToolsTests
{
	/// <summary>
	/// Steps the coroutine until MoveNext returns false and ignores what it yields, so the frame
	/// waits between archive entries take no time.
	/// </summary>
	private static void Run(IEnumerator routine)
	{
		while (routine.MoveNext())
		{
		}
	}

	[Fact]
	public void ReadCallsBackWithNullForAMissingFileAndWriteCreatesTheFolder()
	{
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "game_client", "setting.txt");
		// Starts non-null so that the assertion below shows the callback ran and passed null for
		// the missing file, rather than never running.
		byte[] read = new byte[0];
		Run(FileManager.Read(path, (byte[] bytes) => read = bytes, null));
		Assert.Null(read);

		byte[] written = null;
		// The GUID folder does not exist yet, so this passes only if Write creates it before
		// writing.
		Run(FileManager.Write(path, Encoding.UTF8.GetBytes("1.0.0"), (byte[] bytes) => written = bytes, null));
		Assert.Equal("1.0.0", Encoding.UTF8.GetString(written));
		Run(FileManager.Read(path, (byte[] bytes) => read = bytes, null));
		Assert.Equal("1.0.0", Encoding.UTF8.GetString(read));
	}

	[Fact]
	public void UnpackingExtractsEveryEntryWithItsModeAndReportsProgress()
	{
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		List<string> reports = new List<string>();
		bool complete = false;
		// No MonoBehaviour is passed because Run drives the routine itself, and each of the two
		// file entries gives one progress report.
		Run(FileManager.Unpacking(null, folder, PatchServer.Zip(("client.sh", "#!/bin/sh\n"), ("data/readme.txt", "readme")), (byte[] bytes) => complete = true, (int count, int total) => reports.Add(count + "/" + total)));

		Assert.True(complete);
		Assert.Equal(new[] { "1/2", "2/2" }, reports);
		Assert.Equal("readme", File.ReadAllText(Path.Combine(folder, "data", "readme.txt")));
		Assert.True(File.GetUnixFileMode(Path.Combine(folder, "client.sh")).HasFlag(UnixFileMode.UserExecute));
	}

	[Fact]
	public void AnArgumentMadeByCreateIsFoundByGetAndAMissingOneIsNull()
	{
		string[] lines = { CommandLineArgs.Create(CommandLineArgs.Type.SCREEN_SIZE, "1280x720"), CommandLineArgs.Create(CommandLineArgs.Type.FULL_SCREEN, "true") };
		Assert.Equal("1280x720", CommandLineArgs.Get(CommandLineArgs.Type.SCREEN_SIZE, lines));
		Assert.Equal("true", CommandLineArgs.Get(CommandLineArgs.Type.FULL_SCREEN, lines));
		Assert.Null(CommandLineArgs.Get(CommandLineArgs.Type.FACEBOOK_DATA, lines));
	}
}
