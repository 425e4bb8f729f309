/*
 * Shows progress on the taskbar button of the application's main window through the Windows
 * taskbar COM interface. The static constructor checks for Windows NT 6.1 or later, then creates
 * and initializes that interface once. If creation fails, the error is logged and the interface
 * stays null, so later calls do nothing. Both setters queue their work on the UI dispatcher at
 * background priority and look up the main window handle only when that work runs.
 */
using System;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Helpers;
using static SoltaRia.GALRILOR.Applications.Log;

public static class TaskbarUtility
{
	private static ITaskbarList4 _taskbarList;

    static TaskbarUtility()
    {
        if (!IsSupported())
        {
            // Throwing from the static constructor makes the first use of the class fail with a
            // type initialization error.
            throw new Exception("Taskbar functions not available");
        }

        try
        {
            _taskbarList = (ITaskbarList4) new CTaskbarList();
            // HrInit has to run before any other call on the interface.
            _taskbarList.HrInit();
        }
        catch (Exception e)
        {
           Logger.Error(e);
        }
    }

    private static bool IsSupported()
    {
        OperatingSystem os = Environment.OSVersion;
        // Versions 6.1 and later pass, while 6.0 compares as lower and fails.
        return (os.Platform == PlatformID.Win32NT &&
                !(os.Version.CompareTo(new Version(6, 1)) < 0));
    }

    public static void SetProgressState(TaskbarProgressBarStatus state)
    {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            _taskbarList?.SetProgressState(new WindowInteropHelper(Application.Current.MainWindow).Handle, state);
        }));
    }

    public static void SetProgressValue(int currentValue, int maximumValue)
    {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            // A negative value makes Convert.ToUInt64 throw inside the queued action.
            _taskbarList?.SetProgressValue(new WindowInteropHelper(Application.Current.MainWindow).Handle,
                                       Convert.ToUInt64(currentValue),
                                       Convert.ToUInt64(maximumValue));
        }));
    }
}
