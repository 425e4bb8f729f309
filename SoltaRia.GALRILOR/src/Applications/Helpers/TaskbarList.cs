using System;
using System.Runtime.InteropServices;

namespace SoltaRia.GALRILOR.Applications.Helpers
{
    /// <summary>
    /// The Windows shell's taskbar button interface (Windows 7 and later). The methods keep their
    /// vtable order; those after SetProgressState are not called and not declared.
    /// </summary>
    [ComImport]
    [Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITaskbarList4
    {
        void HrInit();

        void AddTab(IntPtr hwnd);

        void DeleteTab(IntPtr hwnd);

        void ActivateTab(IntPtr hwnd);

        void SetActiveAlt(IntPtr hwnd);

        void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

        void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);

        void SetProgressState(IntPtr hwnd, TaskbarProgressBarStatus tbpFlags);
    }

    /// <summary>
    /// The shell's taskbar list object.
    /// </summary>
    [ComImport]
    [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class CTaskbarList
    {
    }
}
