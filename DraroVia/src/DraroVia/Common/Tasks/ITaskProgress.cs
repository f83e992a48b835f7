/*
 * One progress update: a raw progress object, a log item, completion, and a DtoBase form offered
 * when DoesSupportDtoProgress allows it.
 */
using DraroVia.Common.DTO;
using DraroVia.Common.Progress;

namespace DraroVia.Common.Tasks
{
    public interface ITaskProgress
    {
        object GetProgress();       
        MessageLogItem LogItem { get; }
        bool DoesSupportDtoProgress();
        void Complete();
        DraroVia.DTO.DtoBase GetDtoProgress();
    }
}
