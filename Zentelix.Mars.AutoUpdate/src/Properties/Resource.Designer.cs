using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
namespace Zentelix.Mars.AutoUpdate.Properties
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class Resource
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(Resource.resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("Zentelix.Mars.AutoUpdate.Properties.Resource", typeof(Resource).Assembly);
					Resource.resourceMan = resourceManager;
				}
				return Resource.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return Resource.resourceCulture;
			}
			set
			{
				Resource.resourceCulture = value;
			}
		}

		internal static string CopyConsultFile
		{
			get
			{
				return Resource.ResourceManager.GetString("CopyConsultFile", Resource.resourceCulture);
			}
		}

		internal static string DeleteTempFile
		{
			get
			{
				return Resource.ResourceManager.GetString("DeleteTempFile", Resource.resourceCulture);
			}
		}

		internal static string DownloadLog
		{
			get
			{
				return Resource.ResourceManager.GetString("DownloadLog", Resource.resourceCulture);
			}
		}

		internal static string FileDownloaded
		{
			get
			{
				return Resource.ResourceManager.GetString("FileDownloaded", Resource.resourceCulture);
			}
		}

		internal static string FileExist
		{
			get
			{
				return Resource.ResourceManager.GetString("FileExist", Resource.resourceCulture);
			}
		}

		internal static string ProgramUpdateBegin
		{
			get
			{
				return Resource.ResourceManager.GetString("ProgramUpdateBegin", Resource.resourceCulture);
			}
		}

		internal static string ProgramUpdateException
		{
			get
			{
				return Resource.ResourceManager.GetString("ProgramUpdateException", Resource.resourceCulture);
			}
		}

		internal static string ProgramUpdateFinish
		{
			get
			{
				return Resource.ResourceManager.GetString("ProgramUpdateFinish", Resource.resourceCulture);
			}
		}

		internal Resource()
		{
		}
	}
}
