// Stand-in for AmazonHelper (an older plugin SDK): the author record the readers fill and the plugin
// interface the plugin list shows.
namespace AmazonHelper
{
    public class BaseAuthorInfo
    {
        public BaseAuthorInfo(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public byte[] Image { get; set; }
    }

    public interface IPluginBase
    {
        string Site { get; }

        string Version { get; }
    }
}
