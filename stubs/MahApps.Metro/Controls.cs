// Stand-in for MahApps.Metro.Controls: the two names the library explorer uses (no WPF control here).
namespace MahApps.Metro.Controls
{
    public enum SplitViewPanePlacement
    {
        Left,
        Right
    }

    public class HamburgerMenuItem
    {
        public object CommandParameter { get; set; }
    }
}
