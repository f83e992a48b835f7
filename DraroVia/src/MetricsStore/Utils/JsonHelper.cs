/*
 * Provides Newtonsoft.Json serialization with shared settings: enums written as strings, member
 * errors logged and skipped, and dto or model types serialized with all public members.
 * SerializeToJson and DeserializeJson both use those settings. DeepClone makes a round trip
 * through them, so a clone carries only what they write and read back. DeserializeJToken instead
 * uses the token's default serializer and rethrows after logging.
 */
using System;
using System.Collections.Generic;
using MetricsStore.Utils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NLog;
using DraroVia.Common.Data.Model;
using DraroVia.Common.Log;
using DraroVia.DTO;

namespace MetricsStore.Utils;

public static class JsonHelper
{
    private static readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

    /// <summary>
    /// Serialize options
    /// </summary>
    private static readonly JsonSerializerSettings s_settings = new()
    {
        Converters = new List<JsonConverter> { new StringEnumConverter() },
        Error = ErrorHandler,
        ContractResolver = new DtoContractResolver()
    };

    /// <summary>
    /// Contract resolver that serializes all public members of dto and model types
    /// </summary>
    private sealed class DtoContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Types deriving from DtoBase or ModelBase are forced to OptOut, so their public
            // members are included without attributes even if the type asks for opt-in. Other
            // types keep the serialization mode they declare.
            bool isDto = typeof(DtoBase).IsAssignableFrom(type) || typeof(ModelBase).IsAssignableFrom(type);
            if (!isDto)
                return base.CreateProperties(type, memberSerialization);

            return base.CreateProperties(type, MemberSerialization.OptOut);
        }
    }

    private static readonly Logger s_logger = PlatformLogManager.GetDefaultLogger();

    private static void ErrorHandler(object sender, ErrorEventArgs e)
    {
        s_logger.Error("Failed to serialize object [{@0}]", e);
        // Marking the error handled makes Newtonsoft skip the failing member and carry on, so the
        // output can silently lack values. This applies to reading as well as writing, because the
        // settings are shared.
        e.ErrorContext.Handled = true;
    }

    public static string SerializeToJson(object obj, bool indented = false)
    {
        var formatting = indented ? Formatting.Indented : Formatting.None;
        return JsonConvert.SerializeObject(obj, formatting, s_settings);
    }

    public static T DeserializeJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_settings);

    public static T DeepClone<T>(T obj)
    {
        try
        {
            string json = SerializeToJson(obj);
            return DeserializeJson<T>(json);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to deep clone object [type: '{0}']", typeof(T).FullName);
            // Gives default(T), which is null for reference types, when either half of the round
            // trip throws.
            return default;
        }
    }

    public static T DeserializeJToken<T>(JToken token)
    {
        try
        {
            // ToObject<T>() uses a default serializer rather than s_settings, so the dto contract
            // resolver and error handler do not apply here.
            return token.ToObject<T>();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to deserialize JSON token to specific type [type: '{@0}', token: '{@1}']",
                typeof(T).FullName, token);
            throw;
        }
    }
}
