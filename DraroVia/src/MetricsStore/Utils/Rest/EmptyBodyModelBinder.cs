/*
 * ASP.NET Core model binder that reads the whole request body as a string and deserializes it into
 * T with Newtonsoft.Json's default settings. Success is reported even when the deserialized value
 * is null. Malformed JSON is added as a model-state error under the model name, and binding is
 * marked failed.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;

namespace MetricsStore.Utils.Rest;

/// <summary>
/// Model binder that allows to serialize empty body into non-nullable object instead of exception throwing
/// </summary>
public sealed class EmptyBodyModelBinder<T> : IModelBinder
{
    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        Stream stream = bindingContext.HttpContext.Request.Body;
        using StreamReader reader = new StreamReader(stream);
        string jsonbody = await reader.ReadToEndAsync();
        try
        {
            T obj = JsonConvert.DeserializeObject<T>(jsonbody);
            bindingContext.Result = ModelBindingResult.Success(obj);
        }
        catch (JsonException e)
        {
            bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, e, bindingContext.ModelMetadata);
            bindingContext.Result = ModelBindingResult.Failed();
        }
    }
}
