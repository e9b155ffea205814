using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
namespace Zentelix.EsClient.Appilication.Properties
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class MsgLibrary
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(MsgLibrary.resourceMan, null))
				{
					MsgLibrary.resourceMan = new ResourceManager("Zentelix.EsClient.Appilication.Properties.MsgLibrary", typeof(MsgLibrary).Assembly);
				}
				return MsgLibrary.resourceMan;
			}
		}

		internal static string RemotePluginDispatchServiceOperationTimeOut
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("RemotePluginDispatchServiceOperationTimeOut", MsgLibrary.resourceCulture);
			}
		}
	}
}
