/*
 * XML versionManifest document that holds only the latest published version, as a string read from
 * its lastVersion element.
 */
using System;
using System.Xml.Serialization;
namespace Zentelix.Mars.AutoUpdate
{
	[Serializable, XmlType("versionManifest")]
	public class VersionManifest
	{
		private string _lastVersion;

		[XmlElement("lastVersion")]
		public string LastVersion
		{
			get
			{
				return this._lastVersion;
			}
			set
			{
				this._lastVersion = value;
			}
		}
	}
}
