using FenleBex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace FenleBex.Repository
{
    [Table("Label")]
    public class Label
    {
        public long Id { get; set; }
        [Required]
        [MaxLength(128)]
        public string LabelId { get; set; }
        [MaxLength(128)]
        public string RemoteId { get; set; }
        [Required]
        [MaxLength(100)]
        public string Text { get; set; }
        [Required]
        public short Order { get; set; }
        [Required]
        public bool Enabled { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public Project Project { get; set; }
    }
    /// <summary>
    /// Implements the interface again so that the explicit InitializeDatabase below is the one
    /// Entity Framework reaches through IDatabaseInitializer.
    /// </summary>
    public class CreateOrMigrateDatabaseInitializer<TContext> : CreateDatabaseIfNotExists<TContext>, IDatabaseInitializer<TContext> where TContext : DbContext
    {
        private bool _dbExists;
        private DbModelBuilder _modelBuilder;
        private string _dbPath;
        public CreateOrMigrateDatabaseInitializer(string dbPath, DbModelBuilder modelBuilder)
        {
            _dbExists = System.IO.File.Exists(dbPath);
            _modelBuilder = modelBuilder;
            _dbPath = dbPath;
        }
        void IDatabaseInitializer<TContext>.InitializeDatabase(TContext context)
        {
            base.InitializeDatabase(context);

            // Checked again because the base call may just have created the file, which can make
            // the constructor's value stale.
            _dbExists = System.IO.File.Exists(_dbPath);
            if (_dbExists)
            {
                Migrate(context);
            }
        }
        private void Migrate(DbContext context)
        {
            // user_version is the SQLite header integer read as the current schema version; it is
            // 0 when never set.
            int currentVersion = context.Database.SqlQuery<int>("PRAGMA user_version").First();
            int amountTable = context.Database.SqlQuery<int>("SELECT COUNT(*) FROM sqlite_master AS TABLES WHERE TYPE = 'table'").First();

            //Get Migrations Stored in the Resource Files
            var migrationFiles = GetMigrationFiles();

            // With no tables, only the initial script runs; versioned scripts are not applied on
            // this call.
            if (amountTable == 0)
            {
                //if amountTable = 0 then, find initial script
                string script = FindInitialScript(migrationFiles);
                // The whole script runs as one command inside a transaction, so if it fails
                // nothing is committed.
                using (var transaction = context.Database.BeginTransaction())
                {
                    using (var cmd = (System.Data.SQLite.SQLiteCommand)context.Database.Connection.CreateCommand())
                    {
                        cmd.CommandText = script;
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            else
            {
                //if amountTable > 0 so, find next version
                var next = FindNextVersion(currentVersion, migrationFiles);
                if (next != null)
                {
                    // Example: user_version 2 with resources V1, V3 and V4 runs V3, then V4, and
                    // stops when no number above 4 remains. Each step commits on its own, so a
                    // failing script keeps the earlier steps and throws.
                    while (next != null)
                    {
                        using (var transaction = context.Database.BeginTransaction())
                        {
                            using (var cmd = (System.Data.SQLite.SQLiteCommand)context.Database.Connection.CreateCommand())
                            {
                                cmd.CommandText = next.Item2;
                                cmd.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                        // Continues from the number just applied, not from user_version, which is
                        // read only once.
                        next = FindNextVersion(next.Item1, migrationFiles);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the smallest parsed version above currentVersion and returns it with its script,
        /// or null when none is higher. A name that parses to 0 counts as no version.
        /// </summary>
        private Tuple<int, string> FindNextVersion(int currentVersion, List<Tuple<string, string>> tuples)
        {
            // Contains matches a V anywhere in the name, ignoring case, so initial is left out.
            var versions = tuples.FindAll(item => item != null && item.Item1 != null && item.Item1.Contains("V", StringComparison.InvariantCultureIgnoreCase));
            if (versions != null)
            {
                List<int> versionNumbers = new List<int>();
                for (int i = 0; i < versions.Count; i++)
                {
                    versionNumbers.Add(GetIntVersion(versions[i].Item1));
                }
                versionNumbers.Sort();
                var nextVersion = 0;
                for (int j = 0; j < versionNumbers.Count; j++)
                {
                    if (versionNumbers[j] > currentVersion)
                    {
                        nextVersion = versionNumbers[j];
                        break;
                    }
                }
                if (nextVersion == 0) return null;//not found next version

                // If two names parse to the same number, the first one found supplies the script.
                var tuple = versions.Find(item => GetIntVersion(item.Item1) == nextVersion);
                if (tuple != null)
                {
                    return Tuple.Create(nextVersion, tuple.Item2);
                }
                else return null;//not found the next correct sql script
            }
            else return null;
        }
        /// <summary>
        /// Drops the first character and parses the rest: V12 gives 12, and a non-numeric rest
        /// gives 0.
        /// </summary>
        private int GetIntVersion(string resourceName)
        {
            int result = 0;
            var versionNumber = resourceName.Substring(1);
            if (versionNumber != null)
            {
                int.TryParse(versionNumber, out result);
            }
            return result;
        }
        private string FindInitialScript(List<Tuple<string, string>> tuples)
        {
            var initial = tuples.Find(item => item != null && item.Item1 != null && item.Item1.Equals("initial", StringComparison.InvariantCultureIgnoreCase));
            if (initial != null)
            {
                return initial.Item2;
            }
            else return null;
        }
        private List<Tuple<string, string>> GetMigrationFiles()
        {
            // Reads the resource set for the current culture, falling back to parent cultures, and
            // keeps only string entries as name and content pairs.
            var result = from System.Collections.DictionaryEntry entry in Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true)
                         where (entry.Value.GetType() == typeof(string))
                         select Tuple.Create(entry.Key.ToString(), entry.Value.ToString());
            return result.ToList();
        }
    }
}
