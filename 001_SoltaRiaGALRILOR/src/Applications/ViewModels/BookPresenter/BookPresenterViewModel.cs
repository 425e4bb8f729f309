using System.ComponentModel.Composition;
using System.Waf.Foundation;

namespace SoltaRia.GALRILOR.Applications.ViewModels.BookPresenter
{
    /// <summary>
    /// The pane of the main window that presents the selected book through its view models.
    /// </summary>
    [Export]
    public class BookPresenterViewModel : Model
    {
        [ImportingConstructor]
        public BookPresenterViewModel(BookViewModel bookViewModel)
        {
            BookViewModel = bookViewModel;
        }

        public BookViewModel BookViewModel { get; }

        public T GetViewModel<T>() where T : class
        {
            return BookViewModel as T;
        }
    }

    /// <summary>
    /// Shows the selected book in one of the BookPresenterView modes.
    /// </summary>
    [Export]
    public class BookViewModel : Model
    {
        private BookPresenterView bookPresenterView;
        private object presenter;

        public BookPresenterView BookPresenterView
        {
            get { return bookPresenterView; }
            set { bookPresenterView = value; RaisePropertyChanged(nameof(BookPresenterView)); }
        }

        /// <summary>
        /// The view shown for the current mode; null while it is shown elsewhere.
        /// </summary>
        public object Presenter
        {
            get { return presenter; }
            set { SetProperty(ref presenter, value); }
        }
    }
}
