/*
 * Moves each book's file record out of the Book table into a new BookFile table that links to Book
 * and Drive. It also adds three text columns to Book and drops the old file columns along with
 * Foreground, Background and Version. Up creates BookFile, copies the data across, then removes
 * the Book columns. Down restores the columns, copies each book's first file back, then drops
 * BookFile. In both directions the copy must run while the source and target columns both exist.
 */
namespace SoltaRia.GALRILOR.Domain.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class GALRILOR5 : DbMigration
    {
        public override void Up()
        {
            // The three new columns are nullable and capped at 30 characters, so existing rows get
            // NULL.
            AddColumn("dbo.Book", "LCCN", c => c.String(maxLength: 30));
            AddColumn("dbo.Book", "LcCall", c => c.String(maxLength: 30));
            AddColumn("dbo.Book", "Dewey", c => c.String(maxLength: 30));
            CreateTable(
                "dbo.BookFile",
                c => new
                    {
                        BookFileId = c.Guid(nullable: false),
                        Path = c.String(nullable: false),
                        Size = c.Long(nullable: false),
                        MD5 = c.String(maxLength: 32),
                        DriveId = c.Guid(nullable: false),
                        BookId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.BookFileId)
                .ForeignKey("dbo.Drive", t => t.DriveId)
                .ForeignKey("dbo.Book", t => t.BookId)
                .Index(t => t.DriveId)
                .Index(t => t.BookId);

            // Each copied row reuses its book's BookId as BookFileId, which stays unique because a
            // book yields at most one row. Books with a null Location or DriveIdLocation are
            // skipped, since Path and DriveId are non-null in BookFile, so those books lose their
            // file data once the columns are dropped.
            Sql(@"INSERT INTO [BookFile] (
                        [BookFileId]
                        ,[Path]
                        ,[Size]
                        ,[DriveId]
                        ,[BookId]
                        ,[MD5])
              SELECT
                        [BookId]
                        ,[Location]
                        ,[Size]
                        ,[DriveIdLocation]
                        ,[BookId]
                        ,[MD5]
                FROM [Book] WHERE [Location] IS NOT NULL AND [DriveIdLocation] IS NOT NULL;");

            // The constraint on DriveIdLocation has to be dropped first, because SQL Server will
            // not drop a column that a constraint references.
            Sql(@"ALTER TABLE [Book] DROP CONSTRAINT [BookLocationDrive];");
            Sql(@"ALTER TABLE [Book] DROP COLUMN [DriveIdLocation];");

            DropColumn("dbo.Book", "Location");
            DropColumn("dbo.Book", "MD5");
            DropColumn("dbo.Book", "Size");
            // Foreground, Background and Version were not copied anywhere, so their values are
            // lost here.
            DropColumn("dbo.Book", "Foreground");
            DropColumn("dbo.Book", "Background");
            DropColumn("dbo.Book", "Version");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Book", "Dewey");
            DropColumn("dbo.Book", "LcCall");
            DropColumn("dbo.Book", "LCCN");
            // The Book columns dropped by Up come back; Up kept no copy of Foreground, Background
            // and Version, so those come back empty.
            AddColumn("dbo.Book", "Version", c => c.String());
            AddColumn("dbo.Book", "Background", c => c.String());
            AddColumn("dbo.Book", "Foreground", c => c.String());
            AddColumn("dbo.Book", "Size", c => c.Long());
            AddColumn("dbo.Book", "MD5", c => c.String(maxLength: 32));
            AddColumn("dbo.Book", "Location", c => c.String());
            AddColumn("dbo.Book", "DriveIdLocation", c => c.Guid());
            // Puts back the Drive foreign key under the same name Up dropped, once DriveIdLocation
            // exists again.
            Sql(@"ALTER TABLE [Book] ADD CONSTRAINT [BookLocationDrive] FOREIGN KEY ([DriveIdLocation]) REFERENCES [Drive] ([DriveId]);");

            // Must run before BookFile is dropped. A book holds one file here, so each book takes
            // its first file by BookFileId.
            Sql(@"UPDATE [Book] SET
                        [Location] = (SELECT TOP (1) [Path] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId] ORDER BY [BookFileId])
                        ,[Size] = (SELECT TOP (1) [Size] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId] ORDER BY [BookFileId])
                        ,[DriveIdLocation] = (SELECT TOP (1) [DriveId] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId] ORDER BY [BookFileId])
                        ,[MD5] = (SELECT TOP (1) [MD5] FROM [BookFile] WHERE [BookFile].[BookId] = [Book].[BookId] ORDER BY [BookFileId]);");

            // A book with no BookFile row gets NULL in every restored column, because each
            // subquery returns no row. The foreign keys and indexes are removed before the table
            // itself.
            DropForeignKey("dbo.BookFile", "BookId", "dbo.Book");
            DropForeignKey("dbo.BookFile", "DriveId", "dbo.Drive");
            DropIndex("dbo.BookFile", new[] { "BookId" });
            DropIndex("dbo.BookFile", new[] { "DriveId" });
            DropTable("dbo.BookFile");
        }
    }
}
