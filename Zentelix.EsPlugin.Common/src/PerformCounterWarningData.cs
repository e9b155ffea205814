using Zentelix.EsClient.Appilication;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.Common
{
    public class PerformCounterWarningData
    {
        public WarningLevel WarningLevel;
        public List<Data> Datas;
        public List<DetailData> DetailDatas;
    }
}
