using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
	/// <summary>
	/// One Nakivo job entry. InfoID is an int starting at 0, not a Guid like the other backup
	/// records.
	/// </summary>
	public class NakivoInfoClass
	{
		/// <summary>
		/// 記錄主鍵
		/// </summary>
		public int InfoID { get; set; }
		public string path1 { get; set; }
		/// <summary>
		/// 備份目的地
		/// </summary>
		[Description("備份目的地")]
		public DateTime jobStartDate1 { get; set; }
		/// <summary>
		/// 維護計畫開始
		/// </summary>
		[Description("維護計畫開始")]
		public DateTime EndDateTime1 { get; set; }
		/// <summary>
		/// 維護計畫結束時間
		/// </summary>
		[Description("維護計畫結束時間")]
		public string  Source1 { get; set; }
		/// <summary>
		/// 備份伺服器
		/// </summary>
		[Description("備份伺服器")]
		public string  Status1 { get; set; }
		/// <summary>
		/// 備份狀態
		/// </summary>
		[Description("備份狀態")]
		public string  Error1 { get; set; }
		public DateTime ErrorTime1 { get; set; }
		/// <summary>
		/// 備份異常時間
		/// </summary>
		[Description("備份異常時間")]
		public string  Title1 { get; set; }
		/// <summary>
		/// 備份異常標題
		/// </summary>
		[Description("備份異常標題")]
		public string Description1 { get; set; }
		/// <summary>
		/// 備份異常內容
		/// </summary>
		[Description("備份異常內容")]
		public DateTime RecordDateTime { get; set; }
		/// <summary>
		/// 記錄時間
		/// </summary>
		public NakivoInfoClass()
		{
			InfoID =0;
			path1 =  String.Empty;
			// All the DateTime fields default to construction time, so an unfilled job or error
			// time looks current.
			jobStartDate1 =  DateTime.Now;
			EndDateTime1 =  DateTime.Now;
			Source1 =  String.Empty;
			Status1 =  String.Empty;
			Error1 =  String.Empty;
			ErrorTime1 =  DateTime.Now;
			Title1 =  String.Empty;
			Description1 =  String.Empty;
			RecordDateTime =  DateTime.Now;
		}
	}
}
