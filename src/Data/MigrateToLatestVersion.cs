/*
 * Entity Framework database initializer that brings a database up to date by running every pending
 * migration through DbMigrator. The migrations configuration is created once in the constructor.
 * When DataBaseSettings are given, it is pointed at the database they describe, using DataManager
 * to turn the database type into a provider invariant name.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace BRARETEC.Data {
    public class MigrateToLatestVersion<TContext, TMigrationsConfiguration> : MigrateDatabaseToLatestVersion<TContext, TMigrationsConfiguration> where TContext : DbContext where TMigrationsConfiguration : DbMigrationsConfiguration<TContext>, new() {
        /// <summary>
        /// Built once per initializer and reused on every InitializeDatabase call.
        /// </summary>
        private readonly DbMigrationsConfiguration _config;

        public MigrateToLatestVersion() {
            _config = new TMigrationsConfiguration();
        }

        public MigrateToLatestVersion(DataBaseSettings settings) {
            TMigrationsConfiguration conf = new TMigrationsConfiguration();
            // An unmapped database type gives "" as the provider name here.
            conf.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(settings.ConnectionString, DataManager.GetProviderInvariantName(settings.Type));
            _config = conf;
        }

        /// <summary>
        /// Migrates with the configuration made by the constructor, so the settings' database is
        /// the one migrated.
        /// </summary>
        public override void InitializeDatabase(TContext context) {
            new DbMigrator(_config).Update();
        }

    }

}
