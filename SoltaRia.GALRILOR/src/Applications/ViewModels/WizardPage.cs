/*
 * Six wizard pages, numbered 0 to 5 in declaration order.
 */
namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    public enum WizardPage
    {
        Welcome = 0,
        Language = 1,
        Appearance = 2,
        View = 3,
        Covers = 4,
        Finish = 5,
    }
}
