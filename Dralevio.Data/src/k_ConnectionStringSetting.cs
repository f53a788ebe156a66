/*
 * Holds one configured connection string with its provider name and an Encrypted flag. The stored
 * text is what configuration reads and writes, and the plain ConnectionString is derived from it
 * on first read and cached until the stored text changes.
 */
using System;
using Dralevio.Configuration;
using Dralevio.Common.Tools;
using System.Xml.Serialization;


namespace Dralevio.Data
{
	#region Connection string Setting

	[ConfigurationElementAttribute()]
	public class k_ConnectionStringSetting
	{
		[XmlIgnore()]
		public string ConnectionString
		{
			get
			{
				if (String.IsNullOrEmpty(ms_ConnectionString))
				{
					// The cache is empty after construction or after ConnectionStringEncrypted is
					// set, so the plain text is rebuilt here; an empty result is rebuilt on every
					// read.
					InitConnectinString();
				}
				return ms_ConnectionString;
			}
			set
			{
				ms_ConnectionStringEncrypted = ms_ConnectionString = value;
				Encrypted = false;
			}
		}

		[ConfigurationProperty("ConnectionString")]
		public string ConnectionStringEncrypted
		{
			get
			{
				return ms_ConnectionStringEncrypted;
			}
			set
			{
				ms_ConnectionStringEncrypted = value;
				ms_ConnectionString = String.Empty;
			}
		}

		[ConfigurationProperty("ProviderName")]
		public string ProviderName { get; set; }

		[ConfigurationProperty("Encrypted", DefaultValue = false)]
		public bool Encrypted { get; set; }

		private string ms_ConnectionString, ms_ConnectionStringEncrypted;

		// Detect secured part of connstring
		private static string GetPW(string str)
		{
			int s = str.IndexOf("%$");
			int e = str.IndexOf("$%");
			if (s >= e)
			{
				return null;
			}
			// Returns the span including both markers: for "x=%$AB$%", s=2, e=6 and Substring(2,
			// 6) gives "%$AB$%"; with neither marker s = e = -1 and null is returned.
			return str.Substring(s, e - s + 2);
		}

		private void InitConnectinString()
		{
			string pw;
			if (Encrypted && (!(String.IsNullOrEmpty(pw = GetPW(ms_ConnectionStringEncrypted)))))
			{
				// Only the inner text, "AB" in that example, is unprotected, and the whole marked
				// span is replaced by the result.
				string plainPw = ProtectedDataHelper.Unprotect(pw.Substring(2, pw.Length - 4));
				ms_ConnectionString = ms_ConnectionStringEncrypted.Replace(pw, plainPw);
			}
			else
			{
				ms_ConnectionString = ms_ConnectionStringEncrypted;
			}
		}
	}

	#endregion
}
