/*
 * Contract for a directory node with drive Guid, path, level and name; ChildItems nests further
 * nodes of the same interface, forming a tree.
 */
using System;
using System.Collections.ObjectModel;

namespace SoltaRia.GALRILOR.Domain
{
    public interface ILocationDirectory
    {
        Guid DriveId { get; set; }

        string FullPath { get; set; }

        int Level { get; set; }

        string Name { get; set; }

        bool IsCreated { get; set; }

        ObservableCollection<ILocationDirectory> ChildItems { get; set; }
    }
}
