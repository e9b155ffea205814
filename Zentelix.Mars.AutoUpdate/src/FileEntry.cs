/*
 * One manifest file element, read from its path and md5 attributes; FilesDownloader appends Path
 * to the base URL and the target folder, and hands MD5 to the file download.
 */
using System;
using System.Xml.Serialization;
namespace Zentelix.Mars.AutoUpdate
{
	[Serializable, XmlType("file")]
	public class FileEntry
	{
		private string _path;

		private string _mD5;

		[XmlAttribute("path")]
		public string Path
		{
			get
			{
				return this._path;
			}
			set
			{
				this._path = value;
			}
		}

		[XmlAttribute("md5")]
		public string MD5
		{
			get
			{
				return this._mD5;
			}
			set
			{
				this._mD5 = value;
			}
		}
	}
}
