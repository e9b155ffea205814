using System;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    [DebuggerDisplay("{CollectedTime}-{Value}")]
    public class Data
    {
        public DateTime CollectedTime;

        public double Value;
    }
    public class DataCircularList : CircularList<Data>
    {
        public DataCircularList(int maxLength) : base(maxLength) { }
        public double GetLastAvg(int count)
        {
            double sum = 0;
            int divisor = 0;
            foreach (var data in GetLast(count))
            {
                if (data == null)
                {
                    continue;
                }
                var value = data.Value;
                sum += value;
                divisor++;
            }
            return (divisor > 0 ? sum / divisor : 0);
        }

        public int GetAbnormalCount(int total, double compareValue, CompareOperator compareOperator)
        {
            int count = 0;
            foreach (var data in GetLast(total))
            {
                if (data == null)
                {
                    continue;
                }

                var value = data.Value;
                switch (compareOperator)
                {
                    case CompareOperator.Gt:
                        if (value > compareValue)
                        {
                            count++;
                        }
                        break;

                    case CompareOperator.Lt:
                        if (value < compareValue)
                        {
                            count++;
                        }
                        break;
                }
            }
            return count;
        }
    }
}
