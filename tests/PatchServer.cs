using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>The patch server for a test: a temporary folder served as the stand-in serves its own, on a free loopback port.</summary>
public sealed class PatchServer : IDisposable
{
	public static readonly string Repository = Root(AppContext.BaseDirectory);
	/// <summary>A body that a server or proxy may answer with success: no JSON and no patch list.</summary>
	public const string ERROR_PAGE = "<!DOCTYPE html>\n<html><head><title>502 Bad Gateway</title></head><body><h1>502 Bad Gateway</h1></body></html>\n";
	public readonly string folder = Directory.CreateTempSubdirectory().FullName;
	public readonly string address;
	private readonly int port;
	private Process process;

	public PatchServer()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		this.address = "http://127.0.0.1:" + this.port;
		// Each test runs in a working directory of its own, which holds the launcher's Data/.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
	}

	private static string Root(string folder)
	{
		return File.Exists(Path.Combine(folder, "GameLauncher.slnx")) ? folder : Root(Path.GetDirectoryName(folder.TrimEnd('/')));
	}

	/// <summary>A ZIP archive of executable text files.</summary>
	public static byte[] Zip(params (string name, string text)[] files)
	{
		MemoryStream archive = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
		{
			foreach ((string name, string text) in files)
			{
				ZipArchiveEntry entry = zip.CreateEntry(name);
				entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
				using (StreamWriter writer = new StreamWriter(entry.Open()))
				{
					writer.Write(text);
				}
			}
		}
		return archive.ToArray();
	}

	public void Write(string path, byte[] bytes)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(this.folder, path)));
		File.WriteAllBytes(Path.Combine(this.folder, path), bytes);
	}

	public void Start()
	{
		this.process = Process.Start(new ProcessStartInfo("python3", "-m http.server " + this.port + " --bind 127.0.0.1 --directory " + this.folder) { RedirectStandardError = true, RedirectStandardOutput = true });
		for (int attempt = 0; ; attempt++)
		{
			try
			{
				new TcpClient("127.0.0.1", this.port).Dispose();
				return;
			}
			catch (SocketException) when (attempt < 200)
			{
				Thread.Sleep(25);
			}
		}
	}

	public void Dispose()
	{
		if (this.process != null)
		{
			this.process.Kill();
			this.process.WaitForExit();
		}
	}
}

public static class Frames
{
	/// <summary>Runs the player loop's frames until the condition holds; fails after some seconds.</summary>
	public static void Until(Func<bool> condition, double seconds = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
			{
				throw new TimeoutException("the condition did not hold in " + seconds + " s");
			}
			PlayerLoop.Update();
			Thread.Sleep(5);
		}
	}
}
