using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
namespace Zentelix.Mars.AutoUpdate.Properties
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
					ResourceManager resourceManager = new ResourceManager("Zentelix.Mars.AutoUpdate.Properties.MsgLibrary", typeof(MsgLibrary).Assembly);
					MsgLibrary.resourceMan = resourceManager;
				}
				return MsgLibrary.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return MsgLibrary.resourceCulture;
			}
			set
			{
				MsgLibrary.resourceCulture = value;
			}
		}

		internal static string AnotherProgress
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("AnotherProgress", MsgLibrary.resourceCulture);
			}
		}

		internal static string CE0001
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("CE0001", MsgLibrary.resourceCulture);
			}
		}

		internal static string DonnotDuplicateStart
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("DonnotDuplicateStart", MsgLibrary.resourceCulture);
			}
		}

		internal static string DownloadFile
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("DownloadFile", MsgLibrary.resourceCulture);
			}
		}

		internal static string DownloadFileManifest
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("DownloadFileManifest", MsgLibrary.resourceCulture);
			}
		}

		internal static string FileDownloadError
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("FileDownloadError", MsgLibrary.resourceCulture);
			}
		}

		internal static string Finished
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("Finished", MsgLibrary.resourceCulture);
			}
		}

		internal static string GetRemoteVersion
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("GetRemoteVersion", MsgLibrary.resourceCulture);
			}
		}

		internal static string IsNotPath
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("IsNotPath", MsgLibrary.resourceCulture);
			}
		}

		internal static string IsNotUrl
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("IsNotUrl", MsgLibrary.resourceCulture);
			}
		}

		internal static string MD5Mistack
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("MD5Mistack", MsgLibrary.resourceCulture);
			}
		}

		internal static string OperationCanceled
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("OperationCanceled", MsgLibrary.resourceCulture);
			}
		}

		internal static string TaskIsNotStop
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("TaskIsNotStop", MsgLibrary.resourceCulture);
			}
		}

		internal static string VersionCompareError
		{
			get
			{
				return MsgLibrary.ResourceManager.GetString("VersionCompareError", MsgLibrary.resourceCulture);
			}
		}

		internal MsgLibrary()
		{
		}
	}
}
