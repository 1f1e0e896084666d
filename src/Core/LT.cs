using System;
using System.Collections;
using System.IO;

namespace Torrimex.Toolkit.LanguageTranslation
{
	/// <summary>
	/// Gives the text for a key from the string table embedded in this library, else the key itself.
	/// </summary>
	public static class LT
	{
		private static Hashtable _strings = Load();

		public static string Get(string key)
		{
			string text = (string)_strings[key];
			return text == null ? key : text;
		}

		// One "key=text" a line
		private static Hashtable Load()
		{
			Hashtable strings = new Hashtable();
			using (StreamReader reader = new StreamReader(typeof(LT).Assembly.GetManifestResourceStream("Strings.txt")))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						strings[line.Substring(0, separator)] = line.Substring(separator + 1);
					}
				}
			}
			return strings;
		}
	}
}
