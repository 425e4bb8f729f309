using System;
using System.Runtime.InteropServices;

namespace SoltaRia.GALRILOR.Applications.Helpers
{
    /// <summary>
    /// The shell's taskbar button interface (ShObjIdl.h), declared up to the last method called: the slots keep the
    /// order of ITaskbarList, ITaskbarList2 and ITaskbarList3.
    /// </summary>
    [ComImport, Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITaskbarList4
    {
        void HrInit();

        void AddTab(IntPtr hwnd);

        void DeleteTab(IntPtr hwnd);

        void ActivateTab(IntPtr hwnd);

        void SetActiveAlt(IntPtr hwnd);

        void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);

        void SetProgressValue(IntPtr hwnd, ulong completed, ulong total);

        void SetProgressState(IntPtr hwnd, TaskbarProgressBarStatus state);
    }

    /// <summary>
    /// The shell's TaskbarList object.
    /// </summary>
    [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
    internal class CTaskbarList
    {
    }
}
