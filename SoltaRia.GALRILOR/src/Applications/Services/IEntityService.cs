using System;
using System.Collections.Generic;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.Services
{
    /// <summary>
    /// The library's entities, held in memory (filled from the library file when one is open).
    /// Sync* and the plain names give the same collections.
    /// </summary>
    public interface IEntityService
    {
        BooksRepository BooksRepository { get; }

        Repository<Author> AuthorsRepository { get; }

        DrivesRepository DrivesRepository { get; }

        Repository<Genre> GenresRepository { get; }

        Repository<Publisher> PublisherRepository { get; }

        Repository<Series> SeriesRepository { get; }

        Repository<Tag> TagsRepository { get; }

        SyncObservableCollection<Book> Books { get; }

        SyncObservableCollection<Book> SyncBooks { get; }

        IEnumerable<BookFile> SyncBookFiles { get; }

        SyncObservableCollection<Author> Authors { get; }

        SyncObservableCollection<Genre> Genres { get; }

        SyncObservableCollection<Genre> SyncGenres { get; }

        SyncObservableCollection<Publisher> Publishers { get; }

        SyncObservableCollection<Publisher> SyncPublishers { get; }

        SyncObservableCollection<Series> Seriess { get; }

        SyncObservableCollection<Series> SyncSeriess { get; }

        SyncObservableCollection<Tag> Tags { get; }

        void SuspendNotifications();

        void ResumeNotifications();
    }

    /// <summary>
    /// Saving or dropping the changes made since the last save.
    /// </summary>
    public interface IEntityController
    {
        event EventHandler SavingChanges;

        bool Save();

        void RollBackDatabase();
    }
}
