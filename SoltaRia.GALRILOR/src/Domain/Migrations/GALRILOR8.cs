/*
 * Moves each Book's Thumb, Description and TOC into a new BookFull table keyed by the same BookId,
 * adds several Book columns, retypes Author dates and Book Edition, and drops Author.Role. Up
 * creates and fills BookFull before dropping the old Book columns, and Down reverses this by
 * re-adding them, copying values back, and only then dropping BookFull.
 */
namespace SoltaRia.GALRILOR.Domain.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class GALRILOR8 : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.BookFull",
                c => new
                    {
                        BookId = c.Guid(nullable: false),
                        Thumb = c.Binary(),
                        Description = c.String(),
                        TOC = c.String(),
                    })
                .PrimaryKey(t => t.BookId);
            // Must run after CreateTable and before the DropColumn calls below, since it reads the
            // Book columns they remove; each Book row yields one BookFull row.
            var sql = "INSERT INTO [BookFull] ([BookId] ,[Thumb] ,[Description] ,[TOC]) SELECT  [BookId] ,[Thumb] ,[Description] ,[TOC] FROM [Book];";
            this.Sql(sql);
            AddColumn("dbo.Book", "ASIN", c => c.String());
            AddColumn("dbo.Book", "GoogleID", c => c.String());
            AddColumn("dbo.Book", "IssueNumber", c => c.Int(nullable: false));
            AddColumn("dbo.Book", "Volume", c => c.Int(nullable: false));
            AddColumn("dbo.Book", "AuthorsRoles", c => c.String());
            // The database converts the existing text values to datetime in place.
            AlterColumn("dbo.Author", "BirthDate", c => c.DateTime());
            AlterColumn("dbo.Author", "DeathDate", c => c.DateTime());
            // Down restores Edition as a short.
            AlterColumn("dbo.Book", "Edition", c => c.String(maxLength: 4000));
            DropColumn("dbo.Author", "Role");
            DropColumn("dbo.Book", "Thumb");
            DropColumn("dbo.Book", "TOC");
            DropColumn("dbo.Book", "Description");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Book", "Description", c => c.String());
            AddColumn("dbo.Book", "TOC", c => c.String());
            AddColumn("dbo.Book", "Thumb", c => c.Binary());
            // The copy back must run before BookFull is dropped, or that data is lost.
            var sql = "UPDATE [Book] SET [Thumb] = (SELECT [Thumb] FROM [BookFull] WHERE [BookFull].[BookId] = [Book].[BookId]) ,[Description] = (SELECT [Description] FROM [BookFull] WHERE [BookFull].[BookId] = [Book].[BookId]) ,[TOC] = (SELECT [TOC] FROM [BookFull] WHERE [BookFull].[BookId] = [Book].[BookId]);";
            // Each column is filled by a correlated subquery, so a Book with no matching BookFull
            // row gets NULL in all three.
            this.Sql(sql);
            // Comes back empty, because Up copied no Role values anywhere.
            AddColumn("dbo.Author", "Role", c => c.String(maxLength: 100));
            AlterColumn("dbo.Book", "Edition", c => c.Short());
            AlterColumn("dbo.Author", "DeathDate", c => c.String(maxLength: 20));
            AlterColumn("dbo.Author", "BirthDate", c => c.String(maxLength: 20));
            DropColumn("dbo.Book", "AuthorsRoles");
            DropColumn("dbo.Book", "Volume");
            DropColumn("dbo.Book", "IssueNumber");
            DropColumn("dbo.Book", "GoogleID");
            DropColumn("dbo.Book", "ASIN");
            DropTable("dbo.BookFull");
        }
    }
}
