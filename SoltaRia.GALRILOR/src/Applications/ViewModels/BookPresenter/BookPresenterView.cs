/*
 * Enumerates five book presenter views; DescriptionView is zero and so the default.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels.BookPresenter
{
    public enum BookPresenterView
    {
        DescriptionView, DetailsView, SimilarView, TOCView,Book3D
    }
}
