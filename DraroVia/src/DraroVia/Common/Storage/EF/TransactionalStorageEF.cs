/*
 * Stores and loads entity objects through an EF Core context that a subclass creates, opening a
 * fresh context for each call. OpenContext creates the database schema once per storage instance
 * before handing out the first context. Reads go through Query, which turns off change tracking
 * and includes the navigations of the entity type, while saves and updates both go through Upsert,
 * which decides for each entity of the graph between insert and update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace DraroVia.Common.Storage.EF
{
    /// <summary>
    /// Object storage over an EF Core context; every call runs in its own context and transaction.
    /// Objects are keyed by their "Uid" property and loaded together with their navigations.
    /// </summary>
    public abstract class TransactionalStorageEF<TContext> where TContext : DbContext
    {
        /// <summary>
        /// Key property read by LoadObject through EF.Property, so T need not declare it in its CLR
        /// type.
        /// </summary>
        private const string KeyName = "Uid";
        private readonly object _schemaLock = new object();
        /// <summary>
        /// Set only after EnsureCreated returns, so a failed schema creation is retried by the next
        /// call.
        /// </summary>
        private bool _schemaCreated;

        protected readonly string _connectionString;

        protected TransactionalStorageEF(string connectionString)
        {
            _connectionString = connectionString;
        }

        protected abstract TContext CreateDbContext();

        public IEnumerable<T> LoadObjects<T>() where T : class
        {
            using var context = OpenContext();
            return Query<T>(context).ToList();
        }

        public T LoadObject<T>(string uid) where T : class
        {
            using var context = OpenContext();
            // Returns null when no object has that uid.
            return Query<T>(context).FirstOrDefault(p => Microsoft.EntityFrameworkCore.EF.Property<string>(p, KeyName) == uid);
        }

        public void SaveObject<T>(T obj) where T : class => Upsert(obj);

        public void UpdateObject<T>(T obj) where T : class => Upsert(obj);

        public void RemoveObject<T>(string uid) where T : class
        {
            using var context = OpenContext();
            // Find looks the uid up as the primary key; a missing object makes the call a no-op.
            var obj = context.Set<T>().Find(uid);
            if (obj != null)
            {
                context.Remove(obj);
                context.SaveChanges();
            }
        }

        public async Task<int> RemoveAsync<T, TKey>(Func<TContext, IQueryable<T>, IQueryable<T>> filter) where T : class
        {
            await using var context = OpenContext();
            // The filter narrows the set and the matching rows are deleted in the database without
            // being loaded; the result is the number of deleted rows.
            return await filter(context, context.Set<T>()).ExecuteDeleteAsync();
        }

        private static IQueryable<T> Query<T>(TContext context) where T : class
        {
            // Identity resolution keeps one instance per key in the result, so an entity reached
            // through several navigations is shared.
            IQueryable<T> query = context.Set<T>().AsNoTrackingWithIdentityResolution();
            // Only the direct navigations of T are included, one level deep.
            foreach (var navigation in context.Model.FindEntityType(typeof(T)).GetNavigations())
            {
                query = query.Include(navigation.Name);
            }

            return query;
        }

        /// <summary>
        /// Inserts the objects of the graph that are not stored yet and updates the others.
        /// </summary>
        private void Upsert(object obj)
        {
            using var context = OpenContext();
            // A second context probes the database so lookups don't interfere with the graph
            // tracked in context; it is created after OpenContext has ensured the schema.
            using var probe = CreateDbContext();
            context.ChangeTracker.TrackGraph(obj, node =>
            {
                var key = node.Entry.Metadata.FindPrimaryKey().Properties.Select(p => node.Entry.Property(p.Name).CurrentValue).ToArray();
                // An entity whose key is found is marked Modified and any other Added, e.g. a new
                // child attached to a stored parent is inserted while the parent is updated.
                node.Entry.State = probe.Find(node.Entry.Metadata.ClrType, key) == null ? EntityState.Added : EntityState.Modified;
            });
            context.SaveChanges();
        }

        private TContext OpenContext()
        {
            var context = CreateDbContext();
            lock (_schemaLock)
            {
                if (!_schemaCreated)
                {
                    context.Database.EnsureCreated();
                    _schemaCreated = true;
                }
            }

            return context;
        }
    }
}
