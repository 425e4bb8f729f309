using System;
using System.ComponentModel.Composition.Hosting;
using System.Waf.Applications.Services;

namespace SoltaRia.GALRILOR.Applications.Controllers
{
    /// <summary>
    /// Editions of the program, lowest first.
    /// </summary>
    public enum AVersion
    {
        Free,
        Basic
    }

    /// <summary>
    /// What every part reaches statically: the MEF container set by the start, error reporting and
    /// the edition.
    /// </summary>
    public class ApplicationController
    {
        public static CompositionContainer Container { get; set; }

        /// <summary>
        /// The edition in use. The program holds no licence key, so it stays at the lowest.
        /// </summary>
        public static AVersion AVersion => AVersion.Free;

        public static void ShowError(Exception exception)
        {
            Log.Logger.Error(exception);
            Show(exception.Message);
        }

        public static void ShowError(string message)
        {
            Log.Logger.Error(message);
            Show(message);
        }

        public static void GarbageCollectorStart()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private static void Show(string message)
        {
            Container?.GetExportedValueOrDefault<IMessageService>()?.ShowError(message);
        }
    }
}
