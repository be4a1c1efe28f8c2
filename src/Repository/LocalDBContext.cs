using FenleBex.Util;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;

namespace FenleBex.Repository
{
    /// <summary>
    /// The local store: a SQLite file in the program's data folder. The file is created empty
    /// when missing, since the SQLite provider cannot create a database; the tables come from
    /// the "initial" script of CreateOrMigrateDatabaseInitializer.
    /// </summary>
    public class LocalDBContext : DbContext
    {
        private const string DATABASE_FILE_NAME = "FenleBex.db";

        public LocalDBContext() : base(CreateConnection(), true)
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Project> Projects { get; set; }
        public DbSet<Label> Labels { get; set; }
        public DbSet<DataCard> DataCards { get; set; }
        public DbSet<ObjectStorage> ObjectStorages { get; set; }
        public DbSet<Configuration> Configurations { get; set; }

        public static string GetDatabasePath()
        {
            return Path.Combine(Utilities.GetDataDirectory(), DATABASE_FILE_NAME);
        }

        private static SQLiteConnection CreateConnection()
        {
            string path = GetDatabasePath();
            if (!File.Exists(path))
            {
                SQLiteConnection.CreateFile(path);
            }
            return new SQLiteConnection("Data Source=" + path);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>()
                .HasMany(user => user.Projects)
                .WithMany(project => project.Users)
                .Map(map => map.ToTable("UserProject").MapLeftKey("UserId").MapRightKey("ProjectId"));
            Database.SetInitializer(new CreateOrMigrateDatabaseInitializer<LocalDBContext>(GetDatabasePath(), modelBuilder));
        }
    }

}
