using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace MyFileTools
{
	public static class FileManager
	{
		/// <summary>The file's bytes, or null when it doesn't exist.</summary>
		public static byte[] Read(string path)
		{
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		/// <summary>Writes the bytes, creating the folder, and returns them.</summary>
		public static byte[] Write(string path, byte[] bytes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllBytes(path, bytes);
			return bytes;
		}

		/// <summary>Calls back with the file's bytes, null when it doesn't exist.</summary>
		public static IEnumerator Read(string path, Action<byte[]> callback, Action<Exception> error)
		{
			return FileManager.Call(() => FileManager.Read(path), callback, error);
		}

		/// <summary>Calls back with the bytes written.</summary>
		public static IEnumerator Write(string path, byte[] bytes, Action<byte[]> callback, Action<Exception> error)
		{
			return FileManager.Call(() => FileManager.Write(path, bytes), callback, error);
		}

		private static IEnumerator Call(Func<byte[]> work, Action<byte[]> callback, Action<Exception> error)
		{
			byte[] bytes;
			try
			{
				bytes = work();
			}
			catch (Exception exception)
			{
				if (error != null)
				{
					error(exception);
				}
				yield break;
			}
			if (callback != null)
			{
				callback(bytes);
			}
		}

		/// <summary>
		/// Extracts every entry of the ZIP archive under folder, keeping each file's mode, reports
		/// (entries done, total) after each and waits a frame before the next, then completes.
		/// </summary>
		public static IEnumerator Unpacking(MonoBehaviour iterator, string folder, byte[] archive, Action<byte[]> complete, Action<int, int> progress)
		{
			using (ZipArchive zip = new ZipArchive(new MemoryStream(archive), ZipArchiveMode.Read))
			{
				int total = zip.Entries.Count;
				for (int index = 0; index < total; index++)
				{
					ZipArchiveEntry entry = zip.Entries[index];
					string path = Path.Combine(folder, entry.FullName);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					if (entry.Name.Length > 0)
					{
						entry.ExtractToFile(path, true);
					}
					if (progress != null)
					{
						progress(index + 1, total);
					}
					yield return null;
				}
			}
			if (complete != null)
			{
				complete(archive);
			}
		}
	}
}
