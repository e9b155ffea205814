using System.Collections.Generic;
using System.Diagnostics;
namespace Zentelix.EsPlugin.Common
{
    [DebuggerDisplay("{Name}-{Datas.Count}")]
    public class DetailData
    {
        public string Name;
        public List<Data> Datas;
    }
}
