/*
 * Declares a COM interface for a Windows Script Host shortcut object, reached through IDispatch
 * ids rather than a managed implementation. Every accessor and Save are InternalCall stubs with no
 * managed body, so each call goes to the COM object behind the interface. String values cross as
 * BSTRs. Property values are set one at a time, and Save is the step that writes them out.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier together with ComImport marks this as an embedded interop type, matched to
    /// the real COM interface by this GUID, so the GUID must not change. DefaultMember makes
    /// FullName the default member.
    /// </summary>
    [TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), DefaultMember("FullName"), ComImport]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName
        {
            // The getter has no setter, so FullName is read-only. The BStr return marshaling turns
            // the COM string into a managed string.
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Each property's DispId must match the id on its accessors, because late-bound calls are
        /// routed by that number and not by the name.
        /// </summary>
        [DispId(0x3e8)]
        string Arguments
        {
            [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(0x3e9)]
        string Description
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(0x3eb)]
        string IconLocation
        {
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(0x3ed)]
        string TargetPath
        {
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// WindowStyle is a plain int, so its accessors carry no BStr marshaling, unlike the string
        /// properties.
        /// </summary>
        [DispId(0x3ee)]
        int WindowStyle
        {
            [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(0x3ef)]
        string WorkingDirectory
        {
            [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Properties assigned above are held by the shortcut object until Save is called. Skipping
        /// Save leaves the shortcut file unchanged.
        /// </summary>
        [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
