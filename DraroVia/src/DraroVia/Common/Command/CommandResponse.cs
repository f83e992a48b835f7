/*
 * Outcome of a command: a failure with its flattened exception text, an async task id, or a
 * completed list of DtoBase results. The constructor is private, so instances come only from the
 * static factories. CreateCompleteResponse uses dynamic dispatch to pick the list, single-item or
 * fallback overload. GetResult<T> reads the stored list either as its first element or, when T is
 * enumerable, as a cast sequence.
 */
using DraroVia.Common.DTO;
using DraroVia.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Common.Command
{
    public sealed class CommandResponse
    {
        List<DraroVia.DTO.DtoBase> _result = null;
        string _asyncTaskId = "";
        bool _failed = false;
        string _errorMessage = "";

        private CommandResponse()
        {
        }

        /// <summary>
        /// Walks the InnerException chain, one message per line; an outer "A" wrapping "B" gives
        /// "A", newline, "B", newline, ending with a trailing newline.
        /// </summary>
        static string GetExceptionMessage(Exception ex)
        {
            string m = "";
            for (var p = ex; p != null; p = p.InnerException)
                m += p.Message + Environment.NewLine;
            return m;
        }

        public static CommandResponse CreateFailResponse(Exception ex)
        {
            return new CommandResponse()
            {
                _failed = true,
                _errorMessage = GetExceptionMessage(ex)
            };
        }
        /// <summary>
        /// Like CreateFailResponse, but also stores one failed DtoOperationResult carrying only the
        /// outermost message, so GetResult returns it.
        /// </summary>
        public static CommandResponse CreateFailResponseWithOperationResult(Exception ex)
        {
            return new CommandResponse()
            {
                _failed = true,
                _errorMessage = GetExceptionMessage(ex),
                _result = new List<DraroVia.DTO.DtoBase>() { new DtoOperationResult(false, ex.Message) }
            };
        }

        /// <summary>
        /// Neither result nor failure is set, so IsCompleted stays false and the work is followed
        /// through TaskId.
        /// </summary>
        public static CommandResponse CreateAsyncResponse(string asyncTaskId)
        {
            return new CommandResponse() { _asyncTaskId = asyncTaskId };
        }
        public static CommandResponse CreateCompleteResponse(object responseData)
        {
            // Null gives a response with no result, which reports not completed. Casting to
            // dynamic defers the overload choice to runtime: a DtoBase picks the single-item
            // overload, an IEnumerable<DtoBase> picks the list overload, and anything else falls
            // to the dynamic overload.
            return responseData == null ? new CommandResponse() : CreateResponseInstance((dynamic)responseData);
        }

        /// <summary>
        /// Fallback for any other data: the data is dropped and the response has no result, so
        /// IsCompleted is false.
        /// </summary>
        private static CommandResponse CreateResponseInstance(dynamic responseData)
        {
            return new CommandResponse();
        }
        private static CommandResponse CreateResponseInstance(IEnumerable<DraroVia.DTO.DtoBase> responseData)
        {
            // Copies the sequence into a new list, so later changes to the source do not show
            // here.
            return new CommandResponse() { _result = new List<DraroVia.DTO.DtoBase>(responseData) };
        }

        private static CommandResponse CreateResponseInstance(DraroVia.DTO.DtoBase responseData)
        {
            return new CommandResponse() { _result = new List<DraroVia.DTO.DtoBase>() { responseData } };
        }

        public string TaskId => _asyncTaskId;

        public bool IsFailed() => _failed;

        /// <summary>
        /// An async response is never completed, while an empty result list still counts as
        /// completed.
        /// </summary>
        public bool IsCompleted() => _result != null || _failed;

        public string ErrorMessage => _errorMessage;

        /// <summary>
        /// Null when no list is stored or when the list is empty.
        /// </summary>
        public DraroVia.DTO.DtoBase GetResult() { return _result != null && _result.Count > 0 ? _result[0] : null; }
        public IEnumerable<DraroVia.DTO.DtoBase> GetResults() { return _result; }

        public T GetResult<T>() where T : class
        {
            if (!IsCompleted())
                return null;
            if (_result is null)
                return null;

            // Any T implementing non-generic IEnumerable takes this branch. T must be generic with
            // the element type as its first type argument, as in IEnumerable<DtoTask>.
            if (typeof(T).GetInterface(typeof(System.Collections.IEnumerable).Name) != null)
            {
                var castType = typeof(T).GetGenericArguments()[0];
                if (_result.Count == 0)
                {
                    // An empty list yields Enumerable.Empty of the element type rather than null.
                    return typeof(System.Linq.Enumerable).GetMethod("Empty").MakeGenericMethod(new Type[] { castType }).Invoke(null, null) as T;
                }
                else
                {
                    // The result is an IEnumerable of the element type, so a T such as List<X>
                    // gets null from the as cast. Cast is deferred, so a mismatched element throws
                    // only when enumerated.
                    return typeof(System.Linq.Enumerable).GetMethod("Cast").MakeGenericMethod(new Type[] { castType }).Invoke(null, new[] { _result }) as T;
                }
            }
            else
            {
                // Returns the first result if it is a T, otherwise null.
                return _result.Count > 0 ? _result[0] as T : null;
            }
        }
    }
}
