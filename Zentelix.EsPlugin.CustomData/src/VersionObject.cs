namespace Zentelix.EsPlugin.CustomData
{
    /// <summary>
    /// The E10 install's Version.xml (&lt;VersionObject&gt;&lt;Version&gt;..&lt;/Version&gt;&lt;/VersionObject&gt;).
    /// </summary>
    public class VersionObject
    {
        public string Version { get; set; }
    }
}
