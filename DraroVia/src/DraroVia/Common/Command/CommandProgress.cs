/*
 * Records one progress snapshot (a clamped percentage, an operation text, or a message log item)
 * and exports it as a DtoCommandProgress.
 */
using DraroVia.Common.DTO;
using DraroVia.Common.Progress;
using DraroVia.Common.Tasks;
using DraroVia.DTO;

namespace DraroVia.Common.Command;

/// <summary>
/// CommandProgress
/// </summary>
public class CommandProgress : TaskProgress
{
    public const string RID_COMPLETED = "Successfully Completed";
    public const string RID_PREPARING = "Preparing";
    
    protected uint _percentComplete;
    protected string? _currentOperation = null;

    /// <summary>
    /// The default snapshot starts at 1 percent with no text.
    /// </summary>
    public CommandProgress()
        : this(1, null)
    {
    }

    public CommandProgress(uint percentComplete, string? currentOperation = null)
    {
        // Sets both the base _value and _percentComplete, clamping values above 100, so 250
        // becomes 100.
        _value = _percentComplete = percentComplete > 100 ? 100 : percentComplete;
        _currentOperation = currentOperation;

        // A log item is created only when there is non-empty text.
        if (!string.IsNullOrEmpty(currentOperation))
        {
            _messageLog = new MessageLogItem(currentOperation);
        }
    }

    /// <summary>
    /// The string-only and MessageLogItem constructors leave the percentage at 0.
    /// </summary>
    public CommandProgress(string? currentOperation)
    {
        _currentOperation = currentOperation;
        if (!string.IsNullOrEmpty(currentOperation))
        {
            _messageLog = new MessageLogItem(currentOperation);
        }
    }

    public CommandProgress(MessageLogItem currentOperation)
    {
        _messageLog = currentOperation;
    }

    public override bool DoesSupportDtoProgress() => true;

    public override DtoBase GetDtoProgress()
    {
        return new DtoCommandProgress
        {
            PercentComplete = _percentComplete,
            CurrentOperation = _currentOperation
        };
    }

    /// <summary>
    /// Complete command progress
    /// </summary>
    public override void Complete()
    {
        // From here GetDtoProgress reports 100 percent with the text "Successfully Completed".
        _percentComplete = 100;
        _currentOperation = RID_COMPLETED;
    }
}
