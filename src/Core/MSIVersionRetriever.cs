using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using OpenMcdf;

namespace Torrimex.Obdatra.MSIMetaData
{
	/// <summary>
	/// Reads an installer's version from the Subject of its summary information.
	/// </summary>
	public static class MSIVersionRetriever
	{
		private const int SubjectPropertyId = 3;

		public static void GetMsiVersionFromSubjectSummaryInfo(string msiPath, out int major, out int minor, out int micro)
		{
			MemoryStream data = new MemoryStream();
			using (RootStorage root = RootStorage.OpenRead(msiPath))
			{
				using (CfbStream stream = root.OpenStream("\u0005SummaryInformation"))
				{
					stream.CopyTo(data);
				}
			}

			string subject = ReadStringProperty(data.ToArray(), SubjectPropertyId);
			Match match = Regex.Match(subject, @"v?(\d+)\.(\d+)\.(\d+)\s*$");
			if (!match.Success)
			{
				throw new FormatException("No version ends the subject of " + msiPath + ": " + subject);
			}
			major = Int32.Parse(match.Groups[1].Value);
			minor = Int32.Parse(match.Groups[2].Value);
			micro = Int32.Parse(match.Groups[3].Value);
		}

		// A property set stream: a 28-byte header, then the first section's FMTID and offset.
		// A section: its size, its property count, then an id and offset for each property.
		private static string ReadStringProperty(byte[] data, int propertyId)
		{
			int section = BitConverter.ToInt32(data, 44);
			int count = BitConverter.ToInt32(data, section + 4);
			for (int index = 0; index < count; index++)
			{
				if (BitConverter.ToInt32(data, section + 8 + index * 8) == propertyId)
				{
					int offset = section + BitConverter.ToInt32(data, section + 12 + index * 8);
					int length = BitConverter.ToInt32(data, offset + 4);
					return Encoding.UTF8.GetString(data, offset + 8, length).TrimEnd('\0');
				}
			}
			return String.Empty;
		}
	}
}
