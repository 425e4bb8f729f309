/*
 * Names five book presenter views, numbered 0 to 4.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels.BookPresenter
{
    public enum BookView
    {
        DescriptionView = 0,
        DetailsView = 1,
        SimilarView = 2,
        TOCView = 3,
        Book3D = 4,
    }
}
