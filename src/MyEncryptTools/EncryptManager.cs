namespace MyEncryptTools
{
	/// <summary>The encoding of the patch files: a keyed XOR, so the same call encodes and decodes.</summary>
	public static class EncryptManager
	{
		private static readonly byte[] KEY = { 0x5A, 0xC3, 0x17, 0x8E, 0x3B, 0xF0, 0x64, 0xA9 };

		public static byte[] Decode(byte[] bytes)
		{
			byte[] result = new byte[bytes.Length];
			for (int index = 0; index < bytes.Length; index++)
			{
				result[index] = (byte)(bytes[index] ^ KEY[index % KEY.Length]);
			}
			return result;
		}
	}
}
