// Stand-in for the Evsalin ERP's COM class CounterS.Class1 (CLSID 00A91E05-752B-11D2-A762-0080C86DC5CF),
// which hands out the ERP database connection string. Compile-only: Evsalin's ITMTAUpdatePlugin creates
// the COM object through Type.GetTypeFromCLSID, which aborts Mono, so this type is never instantiated.
using System;

namespace CounterS
{
    public class Class1
    {
        /// <summary>
        /// ITMTAUpdatePlugin calls GetCounter("ResultConnectString", {sql, field}, {field}) and reads
        /// Password=, User ID=, Initial Catalog= and Data Source= out of the returned text.
        /// </summary>
        public virtual object GetCounter(string name, object[] parameters, object[] fields)
        {
            throw new NotSupportedException("The Evsalin counter COM server (CounterS.Class1) is not available on this platform.");
        }
    }
}
