using DraroVia.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    /// <summary>
    /// Статус выполнения операции. 
    /// </summary>
    [Serializable]
    public enum OperationStatusCode { 
        /// <summary>
        /// EStatus.Success is 0. IsSuccess treats every code below GeneralError as a success.
        /// </summary>
        Success = (int)EStatus.Success, 
        /// <summary>
        /// 10000 is the success threshold. Canceled (20000) is above it, so a canceled result also
        /// reports IsSuccess false.
        /// </summary>
        GeneralError = 10000,
        /// <summary>
        /// Операция была отменена
        /// </summary>
        Canceled = 20000
    }


    /// <summary>
    /// Результат выполнения операции. Применяется, когда основное значение результата является простым типом, 
    /// строкой, и т.д., например, boolean, int, datetime
    /// </summary>    
    [DataContract]
    public class DtoOperationResult: DraroVia.DTO.DtoBase
    {
        /// <summary>
        /// Статус операции.
        /// Код EStatus.Success = 0 да и вообще любое число <10000 считается успешной операцией. 
        /// В этом случае свойство Value содержит полезные данные.
        /// Код операций >=10000 - ошибки
        /// </summary>
        [DataMember]
        public int StatusCode { get; set; } = (int)EStatus.Success;
        public const string MessageSuccess = "success";
        public const string MessageCanceled = "canceled";

        /// <summary>
        /// Сообщение операции. Если операция успешно завершена, должно содержать слово success
        /// Если операция завершилась ошибкой, то там будет сообщение об ошибке
        /// Если операция была отменена, то - "canceled"
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Сообщение, содержащее подробное объяснение причины ошибки.
        /// Имеет смысл, когда StatusCode >=10000 (т.е. операция выполнилась с ошибкой).
        /// </summary>
        [DataMember]
        public string DetailedMessage { get; set; }

        /// <summary>
        /// Значение, возвращаемое в случае успешного выполнения операции. Если операция выполнилась с ошибкой, должно быть равно null
        /// </summary>
        [DataMember]
        public DtoBase Value { get; private set; }

        /// <summary>
        /// true если возвращается только единичное значение результата операции.Используется для коллекций значений (DtoEntity или DtoList)
        /// </summary>
        public bool ReturnReference { get; }

        /// <summary>
        /// Leaves StatusCode at Success and Message null, which is what a serializer gets.
        /// </summary>
        public DtoOperationResult() { }

        public DtoOperationResult(bool successfully, string message)
        {
            this.Message = message;
            // A failure always gets GeneralError (10000) and never carries a Value.
            this.StatusCode = successfully ? (int)EStatus.Success : (int)OperationStatusCode.GeneralError;
            this.Value = null;
        }

        public DtoOperationResult(string message, DtoBase value)
        {
            this.Message = message;
            this.StatusCode = (int)EStatus.Success;
            this.Value = value;
        }

        /// <summary>
        /// The code is stored unchecked. For example, 2 (EStatus.Pending) still counts as a success
        /// because it is below 10000.
        /// </summary>
        public DtoOperationResult(int statusCode, string message, DtoBase value)
        {
            this.Message = message;
            this.StatusCode = statusCode;
            this.Value = value;
        }

        public bool IsSuccess()
        {
            // The comparison is strict: 9999 is a success and 10000 is not.
            return StatusCode < (int)OperationStatusCode.GeneralError;
        }

        public bool IsCanceled()
        {
            return StatusCode == (int)OperationStatusCode.Canceled;
        }

        /// <summary>
        /// Завершение успешным результатом (StatusCode=OperationStatusCode.Success)
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult Complete(string message = null)
        {
            // A null message becomes "success".
            return new DtoOperationResult(true, message ?? MessageSuccess);
        }

        /// <summary>
        /// Завершение успешным результатом (StatusCode=OperationStatusCode.Success)
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult Complete<T>(string message, T value)
            where T : class, new()
        {
            // DtoBase values are stored directly and anything else is wrapped in DtoContainer<T>.
            // The message is not defaulted here, so null stays null.
            if (value is DtoBase)            
                return CompleteDto(message, value as DtoBase);            

            return new DtoOperationResult(message, new DtoContainer<T>(value));
        }

        /// <summary>
        /// Завершение успешным результатом (StatusCode=OperationStatusCode.Success)
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult Complete<T>(T value)
            where T : class, new()
        {            
            return DtoOperationResult.Complete<T>(DtoOperationResult.MessageSuccess, value);                  
        }

        /// <summary>
        /// Завершение успешным результатом (StatusCode=OperationStatusCode.Success)
        /// </summary>
        /// <returns></returns>
        private static DtoOperationResult CompleteDto(string message, DtoBase value)
        {
            return new DtoOperationResult(message, value);
        }

        /// <summary>
        /// Завершение успешным результатом (StatusCode=OperationStatusCode.Success)
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult CompleteList<T>(IEnumerable<T> value = null)
            where T : DraroVia.DTO.DtoBase
        {
            // A null sequence becomes an empty list, so Value is never null here.
            return new DtoOperationResult(DtoOperationResult.MessageSuccess, new DraroVia.DTO.DtoList<T>(value ?? Enumerable.Empty<T>() ));
        }

        /// <summary>
        /// Завершение успешным результатом (StatusCode=OperationStatusCode.Success)
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult CompleteListCnt<T>(IEnumerable<T> value = null)
            where T:class, new()
        {
            return new DtoOperationResult(DtoOperationResult.MessageSuccess, new DraroVia.DTO.DtoContainerList<T>(value ?? Enumerable.Empty<T>()));
        }

        /// <summary>
        /// Завершение ошибкой
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult Failed(Exception ex)
        {
            // A null exception yields an empty message and a GeneralError result.
            string msg = ex?.Message ?? "";

            // GetBaseException follows the InnerException chain, so a cancellation wrapped in
            // another exception still maps to Canceled. In that case the exception text goes to
            // DetailedMessage; for other errors it goes to Message.
            if (ex?.GetBaseException() is OperationCanceledException)
                return new DtoOperationResult
                {
                    StatusCode = (int)OperationStatusCode.Canceled,
                    Message = DtoOperationResult.MessageCanceled,
                    DetailedMessage = msg
                };
                        

            return new DtoOperationResult(false, msg);
        }

        /// <summary>
        /// Завершение ошибкой
        /// </summary>
        /// <returns></returns>
        public static DtoOperationResult Failed(string message)
        {
            // A null message becomes an empty string.
            return new DtoOperationResult(false, message ?? "");
        }
    }
}
