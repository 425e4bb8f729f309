/*
 * Configures migrations for BookLibraryEntities to apply automatically, even when they drop data;
 * Seed adds no data.
 */
using System.Data.Entity;

namespace SoltaRia.GALRILOR.Domain.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;


    internal sealed class Configuration : DbMigrationsConfiguration<BookLibraryEntities>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;

        }

        protected override void Seed(BookLibraryEntities context)
        {


        }
    }
}
