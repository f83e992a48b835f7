using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using DraroVia.Common.Storage.EF;

namespace SignInManagement.AuthStorage;

/// <summary>
/// Storage db context used for account provider implementation.
/// </summary>
public class AuthStorageEf : TransactionalStorageEF<AuthStorageContext>, IDesignTimeDbContextFactory<AuthStorageContext>
{
    /// <inheritdoc />
    public AuthStorageEf() : this(_defaultConnectionString)
    {
    }

    /// <inheritdoc />
    public AuthStorageEf(string connectionString) : base(
        string.IsNullOrEmpty(connectionString) ?
            _defaultConnectionString :
            connectionString)
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="AuthStorageEf"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string for the database.</param>
    /// <param name="syncObject">Optional sync object for synchronization purposes.</param>
    /// <param name="configFileName">Optional config file name.</param>
    /// <param name="eventsFileName">Optional events file name.</param>
    public AuthStorageEf(
        string connectionString,
        object syncObject = null,
        string configFileName = "",
        string eventsFileName = "")
        : this(connectionString)
    {
    }

    private const string DefaultAuthDbFileName = "Auth.db";

    /// <summary>
    /// Places the default database in the application base directory, not the working directory.
    /// The constructor taking a string falls back to it for a null or empty connection string.
    /// </summary>
    private static readonly string _defaultConnectionString = $"Filename = {AppDomain.CurrentDomain.BaseDirectory}/{DefaultAuthDbFileName}";

    /// Creates a new instance of the AuthStorageContext class using the provided design-time arguments.
    public AuthStorageContext CreateDbContext(string[] args)
    {
        // Design-time tooling calls this. Its arguments are ignored and the connection string of
        // the instance is used, which is the default for the parameterless constructor.
        return CreateDbContext();
    }

    /// <summary>
    /// Creates a new instance of the <see cref="AuthStorageContext"/> class.
    /// </summary>
    /// <returns>A new instance of the <see cref="AuthStorageContext"/> class.</returns>
    protected override AuthStorageContext CreateDbContext()
    {
        // Sensitive data logging is always off for contexts created here.
        return new AuthStorageContext(_connectionString, false);
    }

}
