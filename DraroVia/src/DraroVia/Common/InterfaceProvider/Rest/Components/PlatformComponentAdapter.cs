using DraroVia.Common.Authentication.Configuration;
using DraroVia.Common.Command;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.Data.Model;
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.Data.Model.Platform;
using DraroVia.Common.DTO;
using DraroVia.Common.Services;
using DraroVia.Common.Tasks;
using DraroVia.DTO;

namespace DraroVia.Common.InterfaceProvider.Rest.Components
{
    /// <summary>
    /// Base for REST adapters. It holds the platform and the mapper that turns platform DTOs into
    /// API models.
    /// </summary>
    public abstract class ComponentAdapter
    {
        public readonly IPlatform Platform;
        public readonly IModelsMapper ModelsMapper;

        /// <summary>
        /// Constructs client for consuming all method within the service
        /// </summary>
        /// <param name="mapper">The model-to-DTO mapper</param>
        protected ComponentAdapter(IPlatform platform, IModelsMapper mapper)
        {
            this.Platform = platform;
            this.ModelsMapper = mapper;
        }
    }


    public class PlatformComponentAdapter : ComponentAdapter
    {
        protected readonly ITaskManager TaskManager;
        protected readonly IPluginsService PluginsService;


        /// <summary>
        /// Constructs client for consuming all method within the service
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="mapper">The model-to-DTO mapper</param>
        public PlatformComponentAdapter(IPlatform platform, IModelsMapper mapper)
            : base(platform, mapper)
        {
            // A null platform leaves TaskManager and PluginsService null. Only CancelTask checks
            // for that; the other members expect both to be set.
            this.TaskManager = platform?.GetTaskManager();
            this.PluginsService = platform?.Services.GetService<IPluginsService>();
        }

        /// <summary>
        /// Cancels the task.
        /// </summary>
        /// <param name="taskUid">The task uid.</param>
        public void CancelTask(string taskUid)
        {
            // An unknown uid or a missing task manager makes cancelling a silent no-op rather than
            // an error.
            var task = TaskManager?.GetTask(taskUid);
            if (task == null)
                return;
            
            task.Cancel(false);
        }

        public TaskModel GetTask(string taskUid)
        {
            var task = this.TaskManager.GetTask(taskUid);
            // Null means no task with this uid, so callers can tell an unknown task apart from an
            // empty one.
            if (task == null) return null;

            return this.ModelsMapper.Map<TaskModel>(task?.GetDto());
        }

        public TaskResultModel GetTaskResult(string taskUid)
        {
            var task = this.TaskManager.GetTask(taskUid);
            if (task == null) return null;

            // The task result is read as a DtoOperationResult before mapping to the API model.
            return this.ModelsMapper.Map<TaskResultModel>(task?.Result.GetResult<DtoOperationResult>());
        }
    }

    /// <summary>
    /// Adapter bound to one plugin, resolved by name once at construction and reused for every
    /// command.
    /// </summary>
    public abstract class PlatformPluginComponentAdapter : PlatformComponentAdapter
    {
        protected readonly ComponentUid PluginUid = null;

        public PlatformPluginComponentAdapter(string pluginName, IPlatform platform, IModelsMapper mapper)
            : base(platform, mapper)
        {
            // PluginUid stays null when no plugin service is registered.
            this.PluginUid = this.PluginsService?.LookupPlugin(pluginName);
        }

        /// <exception cref="InvalidCommandLookupException">When a valid command is not found by the plugin</exception>
        /// <exception cref="InvalidCommandParameterException">When a parameter type does not match the signature</exception>
        public TaskModel ExecutePluginCommandAsync<TDtoParam1>(string PluginCommandName, dynamic param1)
            where TDtoParam1 : class
        {
            // CallbackWhenDone makes the command run as a task. The caller gets the task model
            // back, not the command result. param1 is mapped to its DTO type before it is sent.
            CommandParameters command = CommandParameters.Create(CommandExecutionType.CallbackWhenDone,
                null,
                ModelsMapper.Map<TDtoParam1>(param1));

            var cr = this.PluginsService.ExecuteCommand(this.PluginUid, PluginCommandName, command);
            
            // The task is fetched by the id from the command result, so the returned model is its
            // state at this moment.
            return this.ModelsMapper.Map<TaskModel>(this.TaskManager.GetTask(cr.TaskId).GetDto());
        }

        /// <exception cref="InvalidCommandLookupException">When a valid command is not found by the plugin</exception>
        /// <exception cref="InvalidCommandParameterException">When a parameter type does not match the signature</exception>
        public TaskModel ExecutePluginCommandAsync(string PluginCommandName, params dynamic[] ts)
        {
            // Unlike the single-parameter overload, ts is passed on unmapped, so the values must
            // already match the command signature.
            CommandParameters command = CommandParameters.Create(CommandExecutionType.CallbackWhenDone,
                null,
                ts);
            
            var cr = this.PluginsService.ExecuteCommand(this.PluginUid, PluginCommandName, command);

            return this.ModelsMapper.Map<TaskModel>(this.TaskManager.GetTask(cr.TaskId).GetDto());
        }

        /// <exception cref="InvalidCommandLookupException">When a valid command is not found by the plugin</exception>
        /// <exception cref="InvalidCommandParameterException">When a parameter type does not match the signature</exception>
        public TModelResult ExecutePluginCommand<TModelResult> (string PluginCommandName, params dynamic[] ts) where TModelResult:ModelBase
        { 
            // No execution type is given. The value is read straight from the command result, not
            // through a task.
            CommandParameters command = CommandParameters.Create(null,ts);
            
            var cr = this.PluginsService.ExecuteCommand(this.PluginUid, PluginCommandName, command);

            return this.ModelsMapper.Map<TModelResult>(CommandHelper.GetOperationResultValue<DtoBase>(cr));
        }
    }

    public class PlatformTokenInfo
    {
        public bool IsValid { get; set; }

        public string ValidationMessage { get; set; }
    }
}
