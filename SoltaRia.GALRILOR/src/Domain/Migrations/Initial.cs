/*
 * Empty first migration: applying or reverting it leaves the schema unchanged.
 */
namespace SoltaRia.GALRILOR.Domain.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
