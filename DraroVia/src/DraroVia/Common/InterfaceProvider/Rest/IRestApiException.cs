/*
 * Contract for exceptions that carry an HTTP status code and an ErrorModel.
 */
using DraroVia.Common.Data.Model.Platform;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    public interface IRestApiException
    {
        int StatusCode { get; }

        ErrorModel Error { get; }
    }
}
