/*
 * Collects stage declarations fluently, starting from Begin. Build turns them into new
 * ProgressStage objects, each with a fresh OperationProgress. Any stage left at the default weight
 * gets an equal share of what the fixed weights leave out of 100.
 */
using System.Linq;
using System.Collections.Generic;

namespace DraroVia.Common.Progress
{
    public class ProgressStageBuilder
    {
        public readonly string Name;
        protected List<ProgressStage> _stages = new List<ProgressStage>();

        /// <summary>
        /// Protected, so callers start through Begin.
        /// </summary>
        protected ProgressStageBuilder(string name)
        {
            Name = name;
        }

        public static ProgressStageBuilder Begin(string name)
        {
            return new ProgressStageBuilder(name);
        }

        public ProgressStageBuilder RegisterStage(string id, int progressWeight = ProgressReporter.StagePositionDefault)
        {
            return RegisterStage(id, null, progressWeight);
        }

        public ProgressStageBuilder RegisterStage(string id, string description, int progressWeight = ProgressReporter.StagePositionDefault)
        {
            // Ids are not checked for duplicates, and ProgressReporter.StartOperation finds only
            // the first stage with a given id.
            _stages.Add( new ProgressStage{ Id = id, PercentageValue = progressWeight, Description = description } );
            return this;
        }

        public List<ProgressStage> Build(IOperationMessagesProvider stdMessagesProvider)
        {
            // Find floating stage percentages.
            int fixedPercentageSum = _stages.Where(st => st.PercentageValue > ProgressReporter.StagePositionDefault).Sum(stv => stv.PercentageValue);
            var floatingStagesCount = _stages.Where(st => st.PercentageValue == ProgressReporter.StagePositionDefault).Count();
            // Integer division rounds the share down. For example, fixed weights 30 and 20 with
            // three floating stages give (100 - 50) / 3 = 16 each, for a total of 98.
            int percentDynValue = floatingStagesCount > 0 ? (100 - fixedPercentageSum) / floatingStagesCount : 0;

            // Adapt stages to progress reporter.
            return _stages.Select(t => {
                // The builder's own stage objects are not reused. Each Build call creates new
                // operations without a cancellation token.
                return new ProgressStage {
                    Id = t.Id, 
                    PercentageValue = ((t.PercentageValue == ProgressReporter.StagePositionDefault) ? percentDynValue : t.PercentageValue),
                    Operation = new OperationProgress(t.Id, stdMessagesProvider), 
                    Description = t.Description
                };
                }).ToList();
        }
    }
}
