/*
 * COM interface to the Windows Update searcher: Search runs a criteria query, QueryHistory pages
 * through installation history, and GetTotalHistoryCount gives the size that bounds those pages.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
    [TypeIdentifier]
    [ComImport]
    public interface IUpdateSearcher
    {
        /// <summary>
        /// startIndex is zero-based; with a total of 5 from GetTotalHistoryCount, QueryHistory(0,
        /// 5) reads every entry.
        /// </summary>
        [DispId(1610743819)]
        [
            return:
                MarshalAs(UnmanagedType.Interface)
        ]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IUpdateHistoryEntryCollection QueryHistory([In] int startIndex, [In] int Count);

        [DispId(1610743820)]
        [
            return:
                MarshalAs(UnmanagedType.Interface)
        ]
        [MethodImpl(MethodImplOptions.InternalCall)]
        ISearchResult Search([MarshalAs(UnmanagedType.BStr), In] string criteria);

        /// <summary>
        /// Set before Search to choose whether it goes online or uses locally cached update data.
        /// </summary>
        [DispId(1610743821)]
        bool Online { [DispId(1610743821)][MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] [DispId(1610743821)] set; }

        [DispId(1610743822)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetTotalHistoryCount();
    }
}
