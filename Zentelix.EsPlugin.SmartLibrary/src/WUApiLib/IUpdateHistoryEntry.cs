/*
 * COM interface for one Windows Update history entry, exposing only its Date; entries come from
 * IUpdateSearcher.QueryHistory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [Guid("BE56A644-AF0E-4E0E-A311-C1D8E695CBFF")]
    [TypeIdentifier]
    [ComImport]
    public interface IUpdateHistoryEntry
    {
        [DispId(1610743812)]
        DateTime Date { [DispId(1610743812)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
