/*
 * Contracts for three-dimensional book display: two image controls take a Book and size through
 * Init and return a Visual, a model exposes a settable Model3DGroup, and two views add camera,
 * snapshot and dialog operations.
 */
using SoltaRia.GALRILOR.Domain;
using System.Waf.Applications;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace SoltaRia.GALRILOR.Applications.Views.BookPresenter
{
    public interface IBackImageControl
    {
        /// <summary>
        /// Differs from IFrontImageControl.Init only by the extra BitmapSource.
        /// </summary>
        void Init(Book book, double width, double height, BitmapSource backimage);

        Visual GetVisual();
    }

    public interface IBook3DModel
    {
        Model3DGroup Model { get; set; }

        void ResizeBook(Book book, bool isAlbum);
    }

    public interface IBook3DView : IView
    {
        void CreateSnapShotMethod();

        void ResetCamera();

        void SaveState();
    }

    public interface IFrontImageControl
    {
        void Init(Book book, double width, double height);

        Visual GetVisual();
    }

    public interface IFullScreen3DView : IView
    {
        void FocusFirstControl();

        void ShowDialog(object owner);

        void Close();
    }
}
