/*
 * One named value inside an alarm record's detail list.
 */
namespace Zentelix.EsClient.Appilication
{
    sealed class AlarmRecordDetail
    {
        public decimal AlarmValue { get; set; }

        public string Name { get; set; }
    }
}
