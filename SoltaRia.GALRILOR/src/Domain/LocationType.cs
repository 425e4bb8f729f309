/*
 * Three location kinds; BookLocation is zero and so the default value.
 */
namespace SoltaRia.GALRILOR.Domain
{
    public enum LocationType
    { BookLocation,FrontCoverLocation,BackCoverLocation }
}
