/*
 * Tracks one operation's progress, from 0 to 100, and its message log. Progress only moves
 * forward, and each real increase raises OnProgressChanged. Messages go into a private MessageLog
 * and are announced through OnLogAdded. Nested operations are created lazily through a single
 * ProgressReporter bound to this instance. That reporter's total is added to the progress this
 * operation had when the reporter was created. Child messages are copied into this log unless the
 * same text is already there. The cancellation token comes from the parent at construction or from
 * BindCancellationToken later.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Progress
{
    internal class OperationProgress : IOperationProgress, IMessageLog
    {
        private readonly string _id;
        private readonly IOperationMessagesProvider _stdMessagesProvider;
        private uint _progressValue = 0;
        private MessageLog _operationLog = new MessageLog();
        private CancellationToken _cancelToken = CancellationToken.None;
        private ProgressReporter _nestedOperations = null;


        public event OperationProgressHandler OnProgressChanged;
        public event OperationLogHandler OnLogAdded;



        public OperationProgress(string id, IOperationMessagesProvider stdMessagesProvider = null, CancellationToken parentCancellationToken = default)
        {
            _id = id;
            _stdMessagesProvider = stdMessagesProvider ?? new OperationMessagesProvider();
            // Passing the default token keeps CancellationToken.None.
            if (parentCancellationToken != default)
            {
                _cancelToken = parentCancellationToken;
            }
        }

        /// <summary>
        /// Find a message in log.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>Null if not found.</returns>
        public MessageLogItem FindMessage(string message, string senderId = null)
        {
            return _operationLog?.FindMessage(message, senderId);
        }

        public virtual void Report(uint progressValue, object progressData = null)
        {
            // Zero is skipped, and UpdateProgress also ignores any value not above the current
            // one.
            if (progressValue != 0)
                UpdateProgress(progressValue);
        }

        public virtual void Report(uint progressValue, string message, object progressData = null)
        {
            if (progressValue != 0)
                UpdateProgress(progressValue);
            // The message is logged with this operation's id as sender. An empty message is
            // dropped by ReportMessage.
            ReportMessage(message, EMessageLogType.Info, OperationId);
        }

        public virtual Exception Failed(Exception ex, string message = null)
        {
            // The exception text wins over the explicit message, and the provider's default
            // failure text is the last fallback.
            ReportMessage(ex?.Message ?? message ?? _stdMessagesProvider?.GetFailedMessage(), 
                EMessageLogType.Error, OperationId);
            // A failed operation is forced to 100 so that it counts as finished in any parent
            // total.
            UpdateProgress(100);
            // Returning the same exception lets a caller write throw progress.Failed(ex).
            return ex;
        }

        public virtual void Completed(string message)
        {
            // Progress is set before the message is logged, so OnProgressChanged fires before
            // OnLogAdded.
            UpdateProgress(100);
            ReportMessage(message ?? _stdMessagesProvider?.GetCompleteMessage(), 
                EMessageLogType.Info, OperationId);
        }

        public virtual uint ProgressValue { get => _progressValue; }
        public virtual string OperationId { get => _id; }

        public virtual IMessageLog MessageLog
        {
            get => this;
        }

        public CancellationToken CancellationToken { get => _cancelToken; }

        public virtual IOperationsProgressReporter BuildNestedOperations(ProgressStageBuilder stageBuilder)
        {
            // Build creates fresh stage operations every time. If a nested reporter already
            // exists, these stages are discarded and the existing reporter is returned.
            List<ProgressStage> builtStages = stageBuilder.Build(_stdMessagesProvider);
            return InitializeNestedOperationsReporter(builtStages);
        }

        public IOperationProgress StartOperation(string id, string description, int progressWeight)
        {
            // Do initialization.
            InitializeNestedOperationsReporter();
            // Without prior BuildNestedOperations, this creates a reporter with no stages and then
            // appends a new stage that becomes current.
            return _nestedOperations.StartNewOperation(id, description, progressWeight);
        }

        public void CheckCancellationRequest()
        {
            _cancelToken.ThrowIfCancellationRequested();
        }

        public virtual void Info(string message, string senderId = null)
        {
            ReportMessage(message, EMessageLogType.Info, senderId);
        }

        public virtual void Warning(string message, string senderId = null)
        {
            ReportMessage(message, EMessageLogType.Warning, senderId);
        }

        public virtual void Failed(string message, Exception ex = null, string senderId = null)
        {
            // The exception text is appended in parentheses. For example, "Copy failed" with ex
            // "Disk full" gives "Copy failed('Disk full')". Unlike Failed(Exception), progress is
            // not changed.
            var messageFormatter = new StringBuilder(message ?? _stdMessagesProvider?.GetFailedMessage());

            if (!string.IsNullOrEmpty(ex?.Message))
                messageFormatter.Append($"('{ex.Message}')");
            ReportMessage(messageFormatter.ToString(), EMessageLogType.Error, senderId);
        }

        public virtual MessageLogItem ReportMessage(string message, EMessageLogType messageType, string senderId)
        {
            // Null or empty text adds nothing, raises no event and returns null.
            if (string.IsNullOrEmpty(message))
                return null;
            var item = _operationLog.ReportMessage(message, messageType, OperationId);
            OnLogAdded?.Invoke(item);
            return item;
        }

        public void BindCancellationToken(CancellationToken cancelToken)
        {
            _cancelToken = cancelToken;
        }


        private void OnChildProgressChanged(uint value)
        {
            // The child total is added to the parent progress captured when the reporter was
            // created. For example, 20 plus a child total of 50 gives 70, while 20 plus 90 gives
            // 110, which UpdateProgress ignores.
            UpdateProgress((_nestedOperations?.ParentContext?.Progress ?? 0) + value);
        }

        private void OnChildLogAdded(MessageLogItem item)
        {
            // Duplicates are detected by message text alone, whatever the sender. A repeat only
            // updates the time the existing item last occurred.
            var parentItem = _operationLog.FindMessage(item.Message);
            if(parentItem != null)
            {
                parentItem.LastTimeOccurred = item.Time;
                return;
            }
            // Add copy of message from child.
            _operationLog.ReportMessage(item);
            OnLogAdded?.Invoke(item);
        }




        private void UpdateProgress(uint progressValue)
        {
            if (progressValue < 0 || progressValue > 100)
                return;
            // A cheap check is made without the lock, then repeated under it. Two threads racing
            // with the same value therefore raise the event only once.
            if (progressValue <= _progressValue)
                return;

            lock (this)
            {
                if (progressValue <= _progressValue)
                    return;
                _progressValue = progressValue;
            }

            // The event is raised after the lock is released, so handlers can call back into this
            // object.
            OnProgressChanged?.Invoke(OperationId, progressValue);
        }

        private ProgressReporter InitializeNestedOperationsReporter(List<ProgressStage> stages = null)
        {
            // The reporter is created at most once, and stages are taken only on the first call.
            if (_nestedOperations != null)
                return _nestedOperations;

            lock (this)
            {
                if (_nestedOperations == null)
                {
                    // The reporter copies this operation's current progress and token at this
                    // moment. A token bound later does not reach nested operations it creates.
                    _nestedOperations = new ProgressReporter(stages, this);
                    _nestedOperations.OnProgressChanged += OnChildProgressChanged;
                    _nestedOperations.OnLogAdded += OnChildLogAdded;
                }
                    
            }

            return _nestedOperations; 
        }
    }
}
