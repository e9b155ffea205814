/*
 * Holds one report row per computer: ids, customer and computer names, IP address, day counts for
 * CPU, RAM, sent and received warnings, a pstSafety flag, RAM size, used and total sizes for
 * drives C to F, a description and an optional date range.
 */
using System;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Report.Windows
{
    public class PcInfoClass
    {
        public class Row
        {
            public Guid infoId { get; set; }

            public Guid deviceId { get; set; }

            public string customerName { get; set; }

            public string computerName { get; set; }

            public string ipAddress { get; set; }

            public Int32 cpuWarningDays { get; set; }
            
            public Int32 ramWarningDays { get; set; }

            public Int32 sentWarningDays { get; set; }

            public Int32 receivedWarningDays { get; set; }

            public bool pstSafety { get; set; }

            public decimal ramSize { get; set; }

            public decimal hddSlotCUsed { get; set; }

            public decimal hddSlotCSize { get; set; }

            public decimal hddSlotDUsed { get; set; }

            public decimal hddSlotDSize { get; set; }

            public decimal hddSlotEUsed { get; set; }

            public decimal hddSlotESize { get; set; }

            public decimal hddSlotFUsed { get; set; }

            public decimal hddSlotFSize { get; set; }
            
            public string description { get; set; }

            public DateTime? startDate { get; set; }

            public DateTime? endDate { get; set; }

            public Row()
            {
                infoId = Guid.NewGuid();
                // deviceId gets a fresh random Guid just like infoId, so a new Row matches no
                // existing device until the caller overwrites it.
                deviceId = Guid.NewGuid();
                cpuWarningDays = 0;
                ramWarningDays = 0;
                sentWarningDays = 0;
                receivedWarningDays = 0;
                // pstSafety is the one flag that defaults to true; every count and size starts at
                // zero.
                pstSafety = true;
                ramSize = decimal.Zero;
                hddSlotCUsed = decimal.Zero;
                hddSlotCSize = decimal.Zero;
                hddSlotDUsed = decimal.Zero;
                hddSlotDSize = decimal.Zero;
                hddSlotEUsed = decimal.Zero;
                hddSlotESize = decimal.Zero;
                hddSlotFUsed = decimal.Zero;
                hddSlotFSize = decimal.Zero;
                // startDate and endDate are nullable and start null, so a row can carry no range
                // at all.
                startDate = null;
                endDate = null;
            }
        }
    }
}
