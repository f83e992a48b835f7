/*
 * Sends a command descriptor to an HTTP endpoint as a JSON POST and reads a CommandResult back
 * from the response body. Execute validates the descriptor and uses a new RestClient on each call.
 * It accepts only a 200 response whose body deserializes to a non-null result. ExecuteAsync runs
 * the same synchronous Execute on the thread pool.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CommandExecutor.Exceptions;
using Newtonsoft.Json;
using RestSharp;

namespace CommandExecutor.Http
{
    /// <summary>
    /// Исполнитель команд по HTTP.
    /// </summary>
    public class RequestExecutor : ICommandExecutor
    {
        private Uri _clientUrl;
        /// <summary>
        /// Request timeout in milliseconds. The default 5000 becomes a five-second TimeSpan on each
        /// request.
        /// </summary>
        private int _requestTimeout;

        /// <summary>
        /// Создавать объект <see cref="RequestExecutor"></see>.
        /// </summary>
        /// <param name="url">HTTP-url сервера, куда будет выполняться запрос.</param>
        /// <param name="requestTimeout">Таймаут запроса.</param>
        public RequestExecutor(Uri url, int requestTimeout = 5000) // по умочанию 5 секунд
        {
            _clientUrl = url;
            _requestTimeout = requestTimeout;
        }

        public CommandResult Execute(CommandDescriptor commandDescriptor)
        {
            try
            {
                if (commandDescriptor == null)
                {
                    throw new SpdkClientException(ClientMessage.COMMAND_DESCRIPTOR_NULL);
                }

                if (string.IsNullOrWhiteSpace(commandDescriptor.Command))
                {
                    throw new SpdkClientException(ClientMessage.COMMAND_IS_EMPTY);
                }

                var client = new RestClient();
                // The whole descriptor is serialized into the body, its privilege flag and sudo
                // password included.
                var request = new RestRequest(_clientUrl, Method.Post)
                {
                    RequestFormat = DataFormat.Json,
                    Timeout = TimeSpan.FromMilliseconds(_requestTimeout),
                }.AddJsonBody(commandDescriptor);
                var response = client.Execute<CommandResult>(request);
                if (response.StatusCode == HttpStatusCode.OK && response.Content != null)
                {
                    // The body is parsed again with Newtonsoft.Json. A body of "null" gives a null
                    // object and the error below.
                    var deserialized = JsonConvert.DeserializeObject<CommandResult>(response.Content);
                    if (deserialized != null)
                    {
                        return deserialized;
                    }

                    throw new SpdkClientException($"Request error: content is empty. Status code: {(int)response.StatusCode}.");
                }
                
                throw new SpdkClientException($"Request error, status code: {(int)response.StatusCode}");
            }
            catch (Exception e)
            {
                // Every exception from the try block is wrapped once more here, the validation and
                // status errors thrown above included. Callers therefore receive a
                // SpdkClientException built from the original exception.
                throw new SpdkClientException(e);
            }
        }

        public Task<CommandResult> ExecuteAsync(CommandDescriptor commandDescriptor)
        {
            return Task.Run(() => Execute(commandDescriptor));
        }
    }
}
