using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SoltaRia.GALRILOR.Applications.Services
{
    /// <summary>
    /// Runs changes to bound collections on the UI thread.
    /// </summary>
    public static class DispatchService
    {
        /// <summary>
        /// Runs the action on the WPF application's thread; where no WPF application runs (tests,
        /// other hosts) the action runs on the calling thread.
        /// </summary>
        public static void Dispatch(Action action)
        {
            if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
            {
                DispatchToApplication(action);
            }
            else
            {
                action();
            }
        }

        // Kept apart so that WPF is loaded only where it is present.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DispatchToApplication(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
