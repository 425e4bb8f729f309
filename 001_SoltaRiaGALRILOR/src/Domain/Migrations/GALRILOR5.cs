namespace SoltaRia.GALRILOR.Domain.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class GALRILOR5 : DbMigration
    {
        public override void Up()
        {
            // Catalogue number columns are nullable and capped at 30 characters.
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

            // Must run before the Book columns are dropped. BookId doubles as BookFileId, so each
            // book gets at most one file row, and books lacking Location or DriveIdLocation get
            // none.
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

            // The constraint goes first because SQL Server will not drop a column that a
            // constraint still depends on.
            Sql(@"ALTER TABLE [Book] DROP CONSTRAINT [BookLocationDrive];");
            Sql(@"ALTER TABLE [Book] DROP COLUMN [DriveIdLocation];");

            DropColumn("dbo.Book", "Location");
            DropColumn("dbo.Book", "MD5");
            DropColumn("dbo.Book", "Size");
            DropColumn("dbo.Book", "Foreground");
            DropColumn("dbo.Book", "Background");
            DropColumn("dbo.Book", "Version");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Book", "Dewey");
            DropColumn("dbo.Book", "LcCall");
            DropColumn("dbo.Book", "LCCN");
            // Keys and indexes are removed before the table they belong to.
            DropForeignKey("dbo.BookFile", "BookId", "dbo.Book");
            DropForeignKey("dbo.BookFile", "DriveId", "dbo.Drive");
            DropIndex("dbo.BookFile", new[] { "BookId" });
            DropIndex("dbo.BookFile", new[] { "DriveId" });
            DropTable("dbo.BookFile");
        }
    }
}
