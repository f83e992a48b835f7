/*
 * Coordinates a list of weighted stages, each with its own OperationProgress. The reporter
 * subscribes to every stage's progress and log events. It combines stage progress into a weighted
 * total that only rises and is capped at 100, and it forwards stage messages unchanged. Stages
 * come from the builder through the list constructor, or are appended at run time by
 * StartNewOperation. _currentStage points at the active stage and moves forward through
 * StartNextOperation.
 */
using System.Linq;
using System.Collections.Generic;

namespace DraroVia.Common.Progress
{


    internal class ProgressReporter : IOperationsProgressReporter
    {
        public const int StagePositionDefault = -1;

        protected readonly IOperationMessagesProvider _stdMessagesProvider;
        protected List<ProgressStage> _builtStages;
        /// <summary>
        /// Written under the lock but read when the event is raised outside it.
        /// </summary>
        protected volatile uint _totalProgress = 0;
        public ProgressParentContext ParentContext = null;

        /// <summary>
        /// A value of -1 means no stage has started yet, and CurrentOperation is then null.
        /// </summary>
        protected int _currentStage = -1;



        public ProgressReporter(List<ProgressStage> stages, IOperationProgress parentContext = null) 
        {
            _builtStages = stages ?? new List<ProgressStage>();
            _builtStages.ForEach(stage => BindToNestedStage(stage));
            if(parentContext != null)
                ParentContext = new ProgressParentContext()
                {
                    Progress = parentContext.ProgressValue,
                    CancellationToken = parentContext.CancellationToken
                };
        }

        /// <summary>
        /// This constructor leaves ParentContext null, so operations it creates get the default
        /// cancellation token.
        /// </summary>
        public ProgressReporter(IOperationMessagesProvider stdMessagesProvider)
        {
            _stdMessagesProvider = stdMessagesProvider;
            _builtStages = new List<ProgressStage>();
        }

        public event ReporterProgressHandler OnProgressChanged;
        public event OperationLogHandler OnLogAdded;


        public virtual IOperationProgress CurrentOperation
        {
            get => _currentStage >= 0 ? _builtStages[_currentStage]?.Operation : null;
        }



        public IOperationProgress StartOperation(string id, string logMessage = null)
        {
            // The lookup matches the exact id and takes the first match. It does not move
            // _currentStage, so StartNextOperation is unaffected.
            var stage = _builtStages.FirstOrDefault(st => st.Id == id);
            if (stage == null)
                throw new System.InvalidOperationException($"Progress stage [ID:'{id}'] not found.");
            // The stage description stands in for a missing log message. It is logged in the
            // stage's own log, and from there it reaches OnLogAdded.
            if (string.IsNullOrEmpty(logMessage))
                logMessage = stage?.Description;
            if(!string.IsNullOrEmpty(logMessage))
            {
                stage?.Operation.MessageLog?.Info(logMessage);
            }

            return stage?.Operation;
        }

        public IOperationProgress StartNextOperation(
            string logMessage = null, 
            ECurrentStageAction stageOperation = ECurrentStageAction.CompleteIfNotFailed)
        {
            ProgressStage stage;
            var current = CurrentOperation;
            // The previous stage is completed if it is below 100. When no stage is current, the
            // lifted comparison is false and nothing is called.
            if (stageOperation == ECurrentStageAction.CompleteIfNotFailed && current?.ProgressValue < 100)
                current.Completed();
            lock(this)
            {
                // The index advances only while another stage exists. Past the end, the result is
                // null and the index stays on the last stage.
                stage = _currentStage + 1 < _builtStages.Count ? _builtStages[++_currentStage] : null;
                if (!string.IsNullOrEmpty(logMessage))
                {
                    stage?.Operation.MessageLog?.Info(logMessage);
                }
            }
            return stage?.Operation;
        }

        public IOperationProgress StartNewOperation(string id, string description, int percentageValue)
        {
            ProgressStage stage = null;
            lock(this)
            {
                stage = new ProgressStage {
                    Id = id, 
                    Description = description, 
                    PercentageValue = percentageValue,
                    Operation = new OperationProgress(id, _stdMessagesProvider, ParentContext?.CancellationToken ?? default)
                };
                _builtStages.Add(stage);
                BindToNestedStage(stage);
                // The appended stage becomes current, so a later StartNextOperation continues
                // after it.
                _currentStage = _builtStages.Count() - 1;
            }
            return stage?.Operation;
        }

        // ---------- private methods -------------

        protected void OnOperationProgressChanged(string id, uint value)
        {
            lock(this)
            {
                var prev = _builtStages.FirstOrDefault(st => st.Id == id);
                if (prev == null)
                    return;

                // A report of zero is ignored.
                if (value == 0) // not changed
                    return;
                
                        
                // Each stage adds weight / (100 / progress), which is weight times progress
                // divided by 100, and a stage at 0 counts as progress 1. For example, weights 30
                // and 70 at progress 100 and 50 give 30 + 35 = 65. The uint cast then truncates
                // the sum.
                var newPosValue = (uint)_builtStages.Sum((stg) => ((decimal)stg.PercentageValue / (100 / (decimal)(stg.Operation.ProgressValue == 0 ? 1 : stg.Operation.ProgressValue) ) ));

                // The total never goes down.
                if (newPosValue <= _totalProgress)
                    return;

                if (newPosValue < 100)
                    _totalProgress = newPosValue;
                else
                    _totalProgress = 100;

            }
            // Raised after the lock is released.
            OnProgressChanged?.Invoke(_totalProgress);
        }

        protected void OnOperationLogAdded(MessageLogItem item)
        {
            OnLogAdded?.Invoke(item);
        }

        private void BindToNestedStage(ProgressStage stage)
        {
            // Every stage needs an Operation here. Stages from the builder and from
            // StartNewOperation always have one.
            stage.Operation.OnProgressChanged += OnOperationProgressChanged;
            stage.Operation.OnLogAdded += OnOperationLogAdded;
        }
    }
}
