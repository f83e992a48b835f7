/*
 * Runs the sessions cleaner and then the refresh token cleaner, either on a fixed-interval
 * background loop or on demand, and records when the last full cleaning finished. A single-slot
 * semaphore stops the loop and CleanIfNeedAsync from cleaning at the same time. The loop only
 * starts when StartAutoCleaner is called. DisposeAsync cancels the loop and waits for it to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using DraroVia.Common.Log;

namespace SignInManagement
{
    public class AuthEntitiesCleaner : IAsyncDisposable, IAuthEntitiesCleaner
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private Task _cleanerTask;
        private CancellationTokenSource _cts;
        private bool _isDisposing;

        private ICleaner _sessionsCleaner;
        private ICleaner _refreshTokenCleaner;

        private readonly TimeSpan _cleanInterval;

        /// <summary>
        /// The initial count of one lets only one of the loop's cleaning and CleanIfNeedAsync run
        /// at a time.
        /// </summary>
        private readonly SemaphoreSlim _cleaningSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Starts at the default DateTimeOffset, so a CleanIfNeedAsync call before any cleaning
        /// finds the interval exceeded.
        /// </summary>
        private DateTimeOffset _lastUpdate;

        #region Ctor
        public AuthEntitiesCleaner(ICleaner sessionsCleaner, ICleaner refreshTokenCleaner, TimeSpan cleanInterval)
        {
            _sessionsCleaner = sessionsCleaner;
            _refreshTokenCleaner = refreshTokenCleaner;

            _cleanInterval = cleanInterval;

            _cts = new CancellationTokenSource();
        }

        #endregion
        #region Public methods

        public void StartAutoCleaner()
        {
            _cleanerTask = AutoCleanerAsync(_cts.Token);
        }

        public async Task CleanAsync()
        {
            await _sessionsCleaner.CleanAsync();
            await _refreshTokenCleaner.CleanAsync();

            // Set only after both cleaners complete. If either cleaner throws, the time stays
            // unchanged and the next CleanIfNeedAsync tries again.
            _lastUpdate = DateTimeOffset.Now;
        }

        public async Task CleanIfNeedAsync()
        {
            await _cleaningSemaphore.WaitAsync();
            try
            {
                // Example: with a 1440-minute interval and the last cleaning 25 hours ago, the
                // difference exceeds one day, so cleaning runs. An exception from CleanAsync
                // reaches the caller after the semaphore is released.
                if (DateTimeOffset.Now - _lastUpdate > _cleanInterval)
                {
                    _logger.Info($"Clean authentication data. [LastClean: {_lastUpdate}]");
                    await CleanAsync();
                }
            }
            finally
            {
                _cleaningSemaphore.Release();
            }
        }

        private async Task AutoCleanerAsync(CancellationToken token)
        {
            // The first iteration cleans at once, before any delay.
            while (!token.IsCancellationRequested)
            {
                await _cleaningSemaphore.WaitAsync();
                try
                {
                    await CleanAsync();
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop keeps running, so one failed cleaning does
                    // not stop later ones.
                    _logger.Error(e);
                }
                finally
                {
                    _cleaningSemaphore.Release();
                }
                try
                {
                    // Cancelling the token ends the wait early with TaskCanceledException, which
                    // exits the loop.
                    await Task.Delay(_cleanInterval, token)
                            .ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (!_isDisposing)
            {
                // The flag makes Cancel run only on the first DisposeAsync call.
                _cts.Cancel();
                _isDisposing = true;
            }
            if (_cleanerTask != null)
            {
                await _cleanerTask;
            }
            if (_cleanerTask != null)
            {
                _cts.Dispose();
                _cleanerTask.Dispose();
                _cleanerTask = null;
            }
        }

        #endregion

    }
}
