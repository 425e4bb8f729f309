// Stand-in for the WPF Application Framework (WAF) System.Waf.Applications namespace: the view/view model
// pairing and the plain command, written from their callers.
using System;
using System.Waf.Foundation;
using System.Windows.Input;

namespace System.Waf.Applications
{
    public interface IView
    {
        object DataContext { get; set; }
    }

    public abstract class ViewModel<TView> : Model where TView : IView
    {
        /// <summary>
        /// Binds the view to this view model by setting its DataContext.
        /// </summary>
        protected ViewModel(TView view)
        {
            ViewCore = view;
            view.DataContext = this;
        }

        public object View => ViewCore;

        protected TView ViewCore { get; }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        // Nothing raises this command's state by hand: WPF asks again whenever its input changes.
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute();
            }
        }
    }
}

namespace System.Waf.Applications.Services
{
    /// <summary>
    /// Fetched from the MEF container; the program exports the implementation.
    /// </summary>
    public interface IMessageService
    {
        void ShowError(string message);
    }
}
