/*
 * COM interface for a Windows Update search result, marked for type equivalence, exposing only the
 * Updates collection that IUpdateSearcher.Search returns.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    [TypeIdentifier]
    [ComImport]
    public interface ISearchResult
    {
        [DispId(1610743811)]
        UpdateCollection Updates { [DispId(1610743811)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
