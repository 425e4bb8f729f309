using System.Data.SQLite;
using System.Data;
using SoltaRia.GALRILOR.Domain;
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Applications.Import;

/// <summary>
/// Interface for importing books from another library database.
/// </summary>
internal interface IAEMImport
{
    /// <summary>
    /// Fills book information from the import source.
    /// </summary>
    /// <param name="book">The book entity to fill with information.</param>
    void FillBook(Book book);
    
    /// <summary>
    /// Gets the list of books to import.
    /// </summary>
    List<Book> ImportBooks { get; }
    
    /// <summary>
    /// Gets or sets whether the import operation is cancelled.
    /// </summary>
    bool IsCancel { get; set; }
    
    /// <summary>
    /// Gets or sets whether a genre has been selected for import.
    /// </summary>
    bool IsSelectGenres { get; set; }
    
    /// <summary>
    /// Gets or sets whether a publisher has been selected for import.
    /// </summary>
    bool IsSelectPublishers { get; set; }
    
    /// <summary>
    /// Gets or sets whether a series has been selected for import.
    /// </summary>
    bool IsSelectSeries { get; set; }
    
    /// <summary>
    /// Loads books from the import source.
    /// </summary>
    void LoadBooks();
    
    /// <summary>
    /// Loads a table of genres from the import source.
    /// </summary>
    /// <returns>A DataTable containing genre information.</returns>
    DataTable LoadTableGenres();
    
    /// <summary>
    /// Loads a table of series from the import source.
    /// </summary>
    /// <returns>A DataTable containing series information.</returns>
    DataTable LoadTableSeries();
    
    /// <summary>
    /// Loads a table of publishers from the import source.
    /// </summary>
    /// <returns>A DataTable containing publisher information.</returns>
    DataTable LoadTablePublishers();
    
    /// <summary>
    /// Gets or sets the selected genre for filtering imports.
    /// </summary>
    string SelectedGenre { get; set; }
    
    /// <summary>
    /// Gets or sets the selected publisher for filtering imports.
    /// </summary>
    string SelectedPublisher { get; set; }
    
    /// <summary>
    /// Gets or sets the selected series for filtering imports.
    /// </summary>
    string SelectedSeries { get; set; }
    
    /// <summary>
    /// Gets or sets the path to the database being imported from.
    /// </summary>
    string DBPath { get; set; }
    
    /// <summary>
    /// Closes the connection to the import source.
    /// </summary>
    void CloseConnection();
}
