/*
 * COM import of the Windows Script Host shortcut interface. It reads and sets a shortcut's target,
 * arguments, working directory, description, icon and window style, then writes the shortcut with
 * Save. Each member carries the DispId the COM object dispatches on, and strings cross the
 * boundary as BSTRs.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// DefaultMember makes FullName the default member, and the Guid is the interface id that
    /// ComImport binds to.
    /// </summary>
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName
        {
            // InternalCall marks these accessors as having no managed body, so the runtime
            // forwards each call to the COM object.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(1000)]
        string Arguments
        {
            [DispId(1000)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // Setters pass the value inward only, marshaled as a BSTR.
            [DispId(1000)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(1001)]
        string Description
        {
            [DispId(1001)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1001)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(1003)]
        string IconLocation
        {
            [DispId(1003)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1003)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// TargetPath is the file or program the shortcut opens.
        /// </summary>
        [DispId(1005)]
        string TargetPath
        {
            [DispId(1005)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1005)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// WindowStyle takes Win32 show-window values, for example 1 for normal, 3 for maximized
        /// and 7 for minimized.
        /// </summary>
        [DispId(1006)]
        int WindowStyle
        {
            [DispId(1006)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1006)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(1007)]
        string WorkingDirectory
        {
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Save writes the shortcut to the file named by FullName. Property changes stay in memory
        /// until it is called.
        /// </summary>
        [DispId(2001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }

}
