/*
 * Gives Entity Framework Core a SQLite model of users, sessions with their claims, refresh tokens
 * and token families, keyed on Uid, with the connection string and the logging flag fixed per
 * context instance.
 */
using Microsoft.EntityFrameworkCore;
using RefreshTokenManagement;
using SignInManagement.AuthStorage.Entities;

namespace SignInManagement.AuthStorage;

/// <summary>
/// SQLite context of the sessions, their users and claims, and the refresh tokens.
/// </summary>
public class AuthStorageContext : DbContext
{
    private readonly string _connectionString;
    private readonly bool _sensitiveDataLogging;

    /// <summary>
    /// Both values are only read in OnConfiguring, so they apply to this instance alone.
    /// </summary>
    public AuthStorageContext(string connectionString, bool sensitiveDataLogging)
    {
        _connectionString = connectionString;
        _sensitiveDataLogging = sensitiveDataLogging;
    }

    public DbSet<User> Users { get; set; }
    public DbSet<Entities.Session> Sessions { get; set; }
    public DbSet<Claim> Claims { get; set; }
    public DbSet<RefreshTokenManagement.RefreshToken> RefreshTokens { get; set; }
    public DbSet<TokenFamily> TokenFamilies { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // When the flag is set, EF Core may put parameter values, such as tokens and claim values,
        // into its logs and exception messages.
        optionsBuilder.UseSqlite(_connectionString).EnableSensitiveDataLogging(_sensitiveDataLogging);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<User>().HasKey(p => p.Uid);
        modelBuilder.Entity<Entities.Session>().HasKey(p => p.Uid);
        modelBuilder.Entity<Claim>().HasKey(p => p.Uid);
        modelBuilder.Entity<RefreshTokenManagement.RefreshToken>().HasKey(p => p.Uid);
        modelBuilder.Entity<TokenFamily>().HasKey(p => p.Uid);
        // Deleting a session deletes its claims as well.
        modelBuilder.Entity<Entities.Session>().HasMany(p => p.Claims).WithOne(p => p.Session).OnDelete(DeleteBehavior.Cascade);
        // Every refresh token must belong to a family, and deleting a family deletes all its
        // tokens.
        modelBuilder.Entity<TokenFamily>().HasMany(p => p.RefreshTokens).WithOne(p => p.TokenFamily).IsRequired().OnDelete(DeleteBehavior.Cascade);
    }
}
