/*
 * Runs a caller-supplied action on a BackgroundWorker while a modal progress dialog is open. The
 * caller sets DoWork, CompleteWork, and any texts or Maximum before calling ShowDialog. The worker
 * then starts, the dialog blocks, and the completion handler closes it. Progress reports reach the
 * bound Progress property, and the Cancel command only requests cancellation.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Views;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// Runs DoWork on a background worker while the progress dialog is shown, then CompleteWork,
    /// then closes the dialog.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProgressViewModel : ViewModel<IProgressView>
    {
        private string text, subText;
        private int maximum, progress;
        private bool isIndeterminate, isCancelVisible = true;
        private ICommand cancel;

        [ImportingConstructor]
        public ProgressViewModel(IProgressView view) : base(view)
        {
            Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            Worker.DoWork += (s, e) => DoWork?.Invoke();
            // An int user state is taken as an absolute count to compare against Maximum;
            // otherwise the percentage is used. For example, ReportProgress(50, 120) gives 120 and
            // ReportProgress(50) gives 50.
            Worker.ProgressChanged += (s, e) => Progress = e.UserState is int count ? count : e.ProgressPercentage;
            Worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null) Controllers.ApplicationController.ShowError(e.Error);
                // CompleteWork also runs after an error or a cancellation, and always before the
                // dialog closes.
                CompleteWork?.Invoke();
                ViewCore.Close();
            };
            // CancelAsync only sets CancellationPending, so the DoWork action has to check it and
            // return before the dialog can close.
            cancel = new DelegateCommand(() => Worker.CancelAsync());
        }

        public BackgroundWorker Worker { get; }

        public Action DoWork { get; set; }

        public Action CompleteWork { get; set; }

        public string Text { get { return text; } set { SetProperty(ref text, value); } }

        public string SubText { get { return subText; } set { SetProperty(ref subText, value); } }

        public int Maximum { get { return maximum; } set { SetProperty(ref maximum, value); } }

        public int Progress { get { return progress; } set { SetProperty(ref progress, value); } }

        public bool IsIndeterminate { get { return isIndeterminate; } set { SetProperty(ref isIndeterminate, value); } }

        public bool IsCancelVisible { get { return isCancelVisible; } set { SetProperty(ref isCancelVisible, value); } }

        public ICommand Cancel { get { return cancel; } set { SetProperty(ref cancel, value); } }

        public void ShowDialog(object owner)
        {
            // The worker is started first because ShowDialog blocks until the completion handler
            // closes the view; calling this again while the worker is busy makes RunWorkerAsync
            // throw.
            Worker.RunWorkerAsync();
            ViewCore.ShowDialog(owner);
        }
    }
}
