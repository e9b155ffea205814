/*
 * Enumerations for KPI cycle codes, report categories, single or multiple display modes, and value
 * units.
 */
using System;
using Zentelix.EsPlugin.Evsalin.Implement;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// Values are set explicitly and start at 1; Week and Ten come after Year.
    /// </summary>
    public enum KpiCycles
    {
        Day = 1,
        Month = 2,
        Quarter = 3,
        Year = 4,
        Week = 5,
        Ten = 6
    }

    public enum ReportType
    {
        Boss,
        Sales,
        Produces,
        Finance,
        None
    }

    public enum DisplayMode
    {
        Single = 0,
        Multiple = 1,
    }

    public enum Unit
    {
        None = 0,
        Thousand = 1,
        TenThousand = 2,
    }
}
