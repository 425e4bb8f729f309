using System.ComponentModel.Composition;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Domain;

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
        private readonly Book3DViewModel book3D;
        private BookPresenterView bookPresenterView;
        private object presenter;
        private Book selectedBook;

        [ImportingConstructor]
        public BookViewModel(Book3DViewModel book3D)
        {
            this.book3D = book3D;
        }

        /// <summary>
        /// Setting it, even to the mode it has, shows that mode's view: the 3D view for Book3D.
        /// </summary>
        public BookPresenterView BookPresenterView
        {
            get { return bookPresenterView; }
            set
            {
                bookPresenterView = value;
                Presenter = value == BookPresenterView.Book3D ? book3D.View : null;
                RaisePropertyChanged(nameof(BookPresenterView));
            }
        }

        /// <summary>
        /// The first book selected in the list; the 3D view shows it too.
        /// </summary>
        public Book SelectedBook
        {
            get { return selectedBook; }
            set
            {
                if (SetProperty(ref selectedBook, value))
                {
                    book3D.SelectedBook = value;
                }
            }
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
