/*
 * Option sets for filtering image searches by colour, people, size and type. In every enum All is
 * zero, which is also the default value of an uninitialised enum field, and each member's
 * LocalizableDescription key equals its own member name, paired with the Strings resource type.
 */
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Applications.ViewModels.ImageSearch
{
    /// <summary>
    /// Explicit values keep each member's number fixed even if members are reordered or inserted,
    /// so code that stores or casts these as integers sees the same numbers.
    /// </summary>
    public enum BImageColor
    {
        [LocalizableDescription("All", typeof(Strings))]
        All = 0,
        [LocalizableDescription("ColorOnly", typeof(Strings))]
        ColorOnly = 1,
        [LocalizableDescription("BlackAndWhite", typeof(Strings))]
        BlackAndWhite = 2,
    }

    public enum BImagePeople
    {
        [LocalizableDescription("All", typeof(Strings))]
        All = 0,
        [LocalizableDescription("JustFaces", typeof(Strings))]
        JustFaces = 1,
        [LocalizableDescription("HeadAndShoulders", typeof(Strings))]
        HeadAndShoulders = 2,
    }

    public enum BImageSize
    {
        [LocalizableDescription("All", typeof(Strings))]
        All = 0,
        [LocalizableDescription("Small", typeof(Strings))]
        Small = 1,
        [LocalizableDescription("Medium", typeof(Strings))]
        Medium = 2,
        [LocalizableDescription("Large", typeof(Strings))]
        Large = 3,
        [LocalizableDescription("Extra", typeof(Strings))]
        Extra = 4,
    }

    public enum BImageType
    {
        [LocalizableDescription("All", typeof(Strings))]
        All = 0,
        [LocalizableDescription("Photograph", typeof(Strings))]
        Photograph = 1,
        [LocalizableDescription("Clipart", typeof(Strings))]
        Clipart = 2,
        [LocalizableDescription("LineDrawing", typeof(Strings))]
        LineDrawing = 3,
        [LocalizableDescription("AnimatedGIF", typeof(Strings))]
        AnimatedGIF = 4,
        [LocalizableDescription("Transparent", typeof(Strings))]
        Transparent = 5,
    }
}
