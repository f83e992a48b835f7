/*
 * Task identifier that can be compared directly with a string id.
 */
namespace DraroVia.Common.Tasks
{
    public interface ITaskID
    {
        bool Equals(string obj);
    }
}
