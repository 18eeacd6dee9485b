using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace DorisLocalDb
{
    /// <summary>
    /// A dataset file (.dorisdb) is a SQLite database: one table of certificates and one row that
    /// describes the dataset.
    /// </summary>
    public class DorisDbContext : DbContext
    {
        private readonly string _path;

        public DorisDbContext(string path)
        {
            _path = path;
        }

        public DbSet<DeathCertificateEntity> DeathCertificates { get; set; }

        public DbSet<DorisDbInfo> Info { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Pooling off, so the file is released once the context is disposed.
            optionsBuilder.UseSqlite($"Data Source={_path};Pooling=False");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Every text column may be empty (the flat certificate declares some as non-nullable).
            foreach (var property in typeof(DeathCertificateEntity).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                modelBuilder.Entity<DeathCertificateEntity>().Property(property.Name).IsRequired(false);
            }
            // Extra columns of the input and the engine's reports are kept as one JSON text.
            modelBuilder.Entity<DeathCertificateEntity>()
                .Property(e => e.ExtraFields)
                .HasConversion(
                    v => v == null ? null : JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                    v => v == null ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(v, (JsonSerializerOptions)null),
                    new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<Dictionary<string, string>>(
                        (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions)null),
                        v => v == null ? 0 : JsonSerializer.Serialize(v, (JsonSerializerOptions)null).GetHashCode(),
                        v => v == null ? null : new Dictionary<string, string>(v)));
        }
    }

    /// <summary>What the dataset holds and how far it has been processed.</summary>
    public class DorisDbInfo
    {
        public int Id { get; set; }
        public string ImportedFrom { get; set; }
        public DateTime Created { get; set; }
        public ProcessingStatusEnum ProcessingStatus { get; set; }
        public bool ContainsTextualData { get; set; }
        public bool ContainsCodedData { get; set; }
        public bool DataPreprocessed { get; set; }
    }
}
