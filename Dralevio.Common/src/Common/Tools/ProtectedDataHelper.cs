using System;
using System.Security.Cryptography;
using System.Text;

namespace Dralevio.Common.Tools
{
	public static class ProtectedDataHelper
	{
		/// <summary>
		/// Decrypts a base64 DPAPI blob (current user) into its UTF-8 text.
		/// </summary>
		public static string Unprotect(string as_Protected)
		{
			byte[] lk_Data = ProtectedData.Unprotect(Convert.FromBase64String(as_Protected), null, DataProtectionScope.CurrentUser);
			return Encoding.UTF8.GetString(lk_Data);
		}
	}
}
