namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// The author record of the plugin SDK, as the readers name it.
    /// </summary>
    public class BaseAuthorInfo : AmazonHelper.BaseAuthorInfo
    {
        public BaseAuthorInfo(string name)
            : base(name)
        {
        }
    }
}
