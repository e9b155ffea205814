/*
 * COM interface for one Windows Update entry, exposing its title, description, last deployment
 * change time and maximum download size.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [Guid("6A92B07A-D821-4682-B423-5C805022CC4D")]
    [TypeIdentifier]
    [DefaultMember("Title")]
    [ComImport]
    public interface IUpdate
    {
        /// <summary>
        /// DispId 0 is the COM default-value dispatch ID, matching DefaultMember so Title is the
        /// default property.
        /// </summary>
        [DispId(0)]
        string Title { [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1610743816)]
        string Description { [DispId(1610743816)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1610743830)]
        DateTime LastDeploymentChangeTime { [DispId(1610743830)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// The COM DECIMAL value marshals to a .NET decimal.
        /// </summary>
        [DispId(1610743831)]
        decimal MaxDownloadSize { [DispId(1610743831)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
