/*
 * Entity Framework context over a SQL Server Compact database of drives, books, files and their
 * lookup tables. The connection-string constructor checks the database against the model; when
 * metadata is missing it backs the file up, and whenever the check fails it runs migrations and
 * removes any constraint on Author.Name before forcing initialization. OnModelCreating sets keys,
 * table names, three join tables and the required file links.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SqlServerCe;
using SoltaRia.GALRILOR.Domain.Migrations;
using Configuration = SoltaRia.GALRILOR.Domain.Migrations.Configuration;

namespace SoltaRia.GALRILOR.Domain
{
    public class BookLibraryEntities : DbContext
    {
        public BookLibraryEntities() : base("Data Source=e:\\Programming\\RealProjects\\Alfa Ebooks Manager\\SoltaRia.GALRILOR.Resources\\newlibrary8.0.sdf;Max Database Size=2000")
        {
        }


        public BookLibraryEntities(string connection) : base(connection)
        {
            // IsCompatible stays false if the check throws, so a database without model metadata
            // is migrated as well.
            this.IsCompatible = false;

            try
            {
                IsCompatible = this.Database.CompatibleWithModel(throwIfNoMetadata: true);
            }
            catch (NotSupportedException)
            {
                try
                {
                    // With throwIfNoMetadata set, the check raises NotSupportedException when the
                    // database has no model metadata; the file is then copied beside itself,
                    // "lib.sdf" to "lib.backup.sdf", replacing any earlier backup, and a failed
                    // copy does not stop the constructor.
                    string newFile = Path.ChangeExtension(Database.Connection.DataSource, ".backup.sdf");
                    File.Copy(Database.Connection.DataSource, newFile, true);
                }
                catch (Exception e1)
                {
                    e1.Message.ToString();
                }
            }


            if (!IsCompatible)
            {
                Configuration configuration=new Configuration();
                // Migrations target the same connection string with the SQL Server Compact 4.0
                // provider, and Update applies every pending migration before the index lookup
                // below.
                configuration.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(connection, "System.Data.SqlServerCe.4.0");
                new DbMigrator(configuration).Update();

                //для обновления до 1.1 - удаляем уникальность по авторам
                var indexName =
                    this.Database.SqlQuery<String>(
                        "SELECT INDEX_NAME FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME = 'Author' AND COLUMN_NAME='Name'")
                        .FirstOrDefaultAsync().Result;
                // Runs only when an index on Author.Name is found, so a database without one skips
                // both statements.
                if (!string.IsNullOrEmpty(indexName))
                {
                    Database.ExecuteSqlCommand(string.Format("ALTER TABLE[Author] DROP CONSTRAINT[{0}];", indexName));
                    Database.ExecuteSqlCommand("ALTER TABLE Author ALTER COLUMN Name nvarchar(255);");
                }
            }
            // Passing true runs the initializer even if it already ran for this context type in
            // this process.
            Database.Initialize(true);
        }

        public bool IsCompatible { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {


            modelBuilder.Entity<BookFull>().HasKey(g => g.BookId);
            modelBuilder.Entity<Book>().HasKey(g => g.BookId);
            modelBuilder.Entity<Book>().ToTable("Book");
            modelBuilder.Entity<BookFull>().ToTable("BookFull");

           
            // Join tables AuthorBook, GenreBook and TagBook each pair BookId with the other side's
            // key.
            modelBuilder.Entity<Book>().HasMany(s => s.Authors).WithMany(a=>a.Books).Map(m => { m.MapLeftKey("BookId"); m.MapRightKey("AuthorId"); m.ToTable("AuthorBook"); });
            modelBuilder.Entity<Book>().HasMany(s => s.Genres).WithMany(a => a.Books).Map(m => { m.MapLeftKey("BookId"); m.MapRightKey("GenreId"); m.ToTable("GenreBook"); });
            modelBuilder.Entity<Book>().HasMany(s => s.Tags).WithMany(a => a.Books).Map(m => { m.MapLeftKey("BookId"); m.MapRightKey("TagId"); m.ToTable("TagBook"); });


            // Every BookFile needs both a Book and a Drive.
            modelBuilder.Entity<Book>().HasMany(b => b.BookFiles).WithRequired(f=>f.Book);
            modelBuilder.Entity<BookFile>().HasRequired(b => b.Drive).WithMany(f => f.BookFiles);
            base.OnModelCreating(modelBuilder);
        }




        public new bool HasChanges
        {
            get
            {
                // DetectChanges runs first so edits to plain entity properties reach the state
                // entries; the result is true if any entry is added, modified or deleted.
                ChangeTracker.DetectChanges();

                var objectStateEntryAdded = ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Added);
                var objectStateEntryModified = ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Modified);
                var objectStateEntryDeleted = ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted);

                return objectStateEntryAdded.Any() || objectStateEntryModified.Any() || objectStateEntryDeleted.Any();
            }
        }


        public new System.Data.Entity.Core.Objects.ObjectContext ObjectContext
        {
            get { return ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext; }
        }


        public void AcceptAllChanges()
        {
            // Marks every tracked entry unchanged without writing to the database, so HasChanges
            // reads false until new edits.
            this.ObjectContext.AcceptAllChanges();
        }

        public virtual DbSet<Drive> Drives { get; set; }

        public virtual DbSet<Book> Books { get; set; }
        public virtual DbSet<BookFull> BookFullSet { get; set; }

        public virtual DbSet<Genre> Genres { get; set; }

        public virtual DbSet<Author> Authors { get; set; }

        public virtual DbSet<Publisher> Publishers { get; set; }

        public virtual DbSet<Tag> Tags { get; set; }

        public virtual DbSet<Series> Series { get; set; }


        public virtual DbSet<BookFile> BookFiles { get; set; }


    }
}
