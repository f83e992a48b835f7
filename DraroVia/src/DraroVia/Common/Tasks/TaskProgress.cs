using DraroVia.Common.Progress;
using DraroVia.DTO;

namespace DraroVia.Common.Tasks
{
    /// <summary>
    /// Base of the progress values a task reports: a progress value and an optional log message.
    /// </summary>
    public abstract class TaskProgress : ITaskProgress
    {
        protected object _value;
        protected MessageLogItem _messageLog;

        public virtual object GetProgress() => _value;

        public MessageLogItem LogItem => _messageLog;

        public virtual bool DoesSupportDtoProgress() => false;

        public virtual DtoBase GetDtoProgress() => null;

        public virtual void Complete()
        {
            // Completion is always the value 100 boxed as a uint, whatever type derived classes
            // store in _value.
            _value = 100u;
        }
    }
}
