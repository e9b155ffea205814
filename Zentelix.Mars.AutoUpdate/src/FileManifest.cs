/*
 * XML root that lists the files to download plus a description; FilesDownloader walks Files in
 * order.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
namespace Zentelix.Mars.AutoUpdate
{
	[Serializable, XmlType("fileManifest")]
	public sealed class FileManifest
	{
		private Collection<FileEntry> _files;

		private string _description;

		[XmlArray("files"), XmlArrayItem(ElementName = "file")]
		public Collection<FileEntry> Files
		{
			get
			{
				return this._files;
			}
			set
			{
				this._files = value;
			}
		}

		[XmlElement("description")]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
			}
		}

		/// <summary>
		/// Files starts empty, so a new manifest, or one deserialized without a files element,
		/// enumerates as empty rather than null.
		/// </summary>
		public FileManifest()
		{
			this.Files = new Collection<FileEntry>();
		}
	}
}
