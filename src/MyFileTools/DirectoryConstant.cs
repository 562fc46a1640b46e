using System.IO;
using MyResourceTools;

namespace MyFileTools
{
	public static class DirectoryConstant
	{
		/// <summary>
		/// The launcher's data folder, "Data" under the working directory. It holds setting.txt,
		/// game_client/ and patch_data/.
		/// </summary>
		public static string DATA_PATH
		{
			get { return Path.GetFullPath(ResourceManager.ROOT_DATA_PATH); }
		}
	}
}
