namespace SoltaRia.GALRILOR.Domain.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class GALRILOR82 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.Book", "Year", c => c.Int(nullable: false));
            AddColumn("dbo.Book", "Month", c => c.Int(nullable: false));
            AddColumn("dbo.Book", "Day", c => c.Int(nullable: false));


            try
            {


                string sql = "UPDATE [Book]    SET [Year] = DATEPART ( yyyy , [PublishDate]);";
                Sql(sql);

                sql = "UPDATE [Book]    SET [Month] = DATEPART ( mm , [PublishDate]);";
                Sql(sql);

                sql = "UPDATE [Book]    SET [Day] = DATEPART ( dd , [PublishDate]);";

                Sql(sql);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            AlterColumn("dbo.Author", "BirthDate", c => c.String(maxLength: 4000));
            AlterColumn("dbo.Author", "DeathDate", c => c.String(maxLength: 4000));
            DropColumn("dbo.Book", "PublishDate");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Book", "PublishDate", c => c.DateTime(nullable: false));
            // Rebuilt before Year, Month and Day are dropped; as in Book.PublishDate a missing
            // month or day counts as the first. A book without a year, or with one outside the
            // datetime range, keeps the default date.
            Sql("UPDATE [Book]    SET [PublishDate] = DATEADD ( dd , CASE WHEN [Day] > 0 THEN [Day] - 1 ELSE 0 END , DATEADD ( mm , CASE WHEN [Month] > 0 THEN [Month] - 1 ELSE 0 END , DATEADD ( yyyy , [Year] - 1900 , '1900-01-01' ) ) ) WHERE [Year] BETWEEN 1753 AND 9999;");
            AlterColumn("dbo.Author", "DeathDate", c => c.DateTime());
            AlterColumn("dbo.Author", "BirthDate", c => c.DateTime());
            DropColumn("dbo.Book", "Day");
            DropColumn("dbo.Book", "Month");
            DropColumn("dbo.Book", "Year");
        }

        string IMigrationMetadata.Id
        {
            get { return "201908230901269_GALRILOR8.2"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(GALRILOR82));
    }
}
