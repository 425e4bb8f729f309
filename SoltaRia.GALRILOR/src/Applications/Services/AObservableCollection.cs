using System.Collections.ObjectModel;

namespace SoltaRia.GALRILOR.Applications.Services
{
    /// <summary>
    /// Observable collection the import dialog keeps its chosen books in.
    /// </summary>
    public class AObservableCollection<T> : ObservableCollection<T>
    {
    }
}
