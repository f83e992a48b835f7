using System;
using System.Threading;

namespace MetricsStore.Utils.Threading;

/// <summary>
/// Helper for allowing multiple readers but only a single writer to a resource.  
/// Supports "using (asyncLock) { ... Protected Code ..}" syntax to assist in  
/// guaranteeing that the lock is released once the protected code is completed. 
/// </summary>  
/// <remarks> 
/// http://msdn.microsoft.com/en-us/magazine/cc163300.aspx
/// <example> 
/// private void Example()
/// {
///     // Create a new reader/writer lock 
///     var myLock = new ReadWriteLockSlim();
///
///     // Use a reader lock to protect our resource 
///     using (myLock.ReadLock())
///     {
///         // Protected Code 
///     }
/// }
/// </example> 
/// </remarks>
[method: System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Lock will be disposed, analyzer doesn't get it.")]
public sealed class ReadWriteLockSlim : IDisposable
{
    /// <summary>
    /// Synchronization object.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new();

    /// <summary>
    /// Aquire a read-only lock.
    /// </summary>
    public IDisposable ReadLock() => new ReaderLock(_lock);

    /// <summary>
    /// Aquire a writer lock. 
    /// </summary>
    public IDisposable WriteLock() => new WriterLock(_lock);

    /// <summary>
    /// ReaderWriterLockSlim.Dispose throws SynchronizationLockException while any lock is held, so
    /// dispose every handle first.
    /// </summary>
    public void Dispose() => _lock.Dispose();

    /// <summary>
    /// Returned as IDisposable, so the struct is boxed. Dispose each handle exactly once; a second
    /// dispose exits a lock that is no longer held and throws.
    /// </summary>
    private readonly struct ReaderLock : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock;

        public ReaderLock(ReaderWriterLockSlim lockSlim)
        {
            _lock = lockSlim;
            // Entered in the constructor. If entering throws, for example on recursion under the
            // default NoRecursion policy, no handle exists and nothing needs exiting.
            _lock.EnterReadLock();
        }

        public void Dispose()
        {
            // Must run on the thread that entered the lock.
            _lock.ExitReadLock();
        }
    }

    private readonly struct WriterLock : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock;

        public WriterLock(ReaderWriterLockSlim lockSlim)
        {
            _lock = lockSlim;
            _lock.EnterWriteLock();
        }

        public void Dispose()
        {
            _lock.ExitWriteLock();
        }
    }
}
