/*
 * Reports an operation's outcome as an EStatus code, an optional message and a dictionary of named
 * results. Factory methods build instances: Succeeded stores its optional result under a default
 * key, and the error factories set only status and message. GetResult reads results back by name;
 * with no name it uses the default key and otherwise falls back to the first entry.
 * DtoStatusParamNames holds string constants for parameter names.
 */
using DraroVia.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    /// <summary>
    /// Статус выполнения операции
    /// </summary>
    public enum EStatus
    {
        /// <summary>
        /// Операция выполнилась успешно
        /// </summary>
        Success,

        /// <summary>
        /// Ошибка. Операция не может быть завершена. Но попытка выполнения была успешной - т.е. все условия для выполнения операции были соблюдены, 
        /// однако ошибка произошла в результате выполнения операции (например в запросе к БД произошла ошибка выполнения.)
        /// </summary>
        GeneralError,

        /// <summary>
        /// Операция для работы в фоновом режиме
        /// </summary>
        Pending,

        SwClusterTaskException,
        
        InvalidParameter,
        
        EntityAlreadyExists,
        
        InvalidCredentials,
        
        ConnectionError,
        
        LoginTempLockedOut,
    }

    public static class DtoStatusParamNames
    {
        public const string Username = "USERNAME";
        public const string LockoutTime = "LOCKOUT_TIME";
        public const string JustLocked = "JUST_LOCKED";
    }

    /// <summary>
    /// Description of the operation status.
    /// </summary>
    [DataContract]
    public class DtoStatus: DraroVia.DTO.DtoBase
    {
        /// <summary>
        /// This is the key under which Succeeded stores its result, and the key GetResult checks
        /// first when no name is given.
        /// </summary>
        private const string DEFAULT_RESULT_KEY = "-";   
        /// <summary>
        /// Serialized under the name "Results" and left null until the first AddResult, so readers
        /// must cope with a null dictionary.
        /// </summary>
        [DataMember(Name = "Results")]
        private Dictionary<string, object> _results;

        [DataMember]
        public EStatus EStatus { get; set; }

        private string _message;
        [DataMember]
        public string Message
        {
            get { return _message; }
            private set { _message = value; }
        }


        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer leaves it out of this
        /// DataContract class.
        /// </summary>
        public Exception ExceptionValue { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps this computed flag out of the serialized form.
        /// </summary>
        [IgnoreDataMember]
        public bool IsSuccess
        {
            // Only Success counts; Pending and every error code give false.
            get { return this.EStatus == EStatus.Success; }
        }

        /// <summary>
        /// Creates the dictionary on first access. AddResult goes through here, while GetResult
        /// reads _results directly so that reading never allocates.
        /// </summary>
        private Dictionary<string, object> Result
        {
            get { return _results ?? (_results = new Dictionary<string, object>()); }           
        }
                                                        

        /// <summary>
        /// Casting through dynamic applies runtime conversions based on the stored value's actual
        /// type, so a stored int can come back as long. A null result requested as a value type
        /// throws at runtime.
        /// </summary>
        public T GetResult<T>(string paramName = null)
        {
            return (T)(dynamic)GetResult(paramName);            
        }

        public object GetResult(string paramName = null)
        {
            // A null or empty dictionary gives null for any name.
            if (_results == null || _results.Count <=0 ) return null;

            object ret = null;

            // With no name, the default key wins; otherwise the first entry in the dictionary's
            // enumeration order is returned.
            if (string.IsNullOrEmpty(paramName))
            {                                
                if (_results.Count > 0)
                {
                    if (_results.TryGetValue(DtoStatus.DEFAULT_RESULT_KEY, out ret))
                    {
                        return ret;
                    }
                }

                return _results.FirstOrDefault().Value;
            }
                                
            // An unknown name leaves ret null, so null is returned.
            if (_results.TryGetValue(paramName, out ret)) return ret;
                                
            return ret;
            
        }        

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null name. Returns this so calls can be chained.
        /// </summary>
        public DtoStatus AddResult(string name, object value)
        {
            Result.Add(name, value);
            return this;
        }
                                                

        /// <summary>
        /// A null result adds nothing, so GetResult then returns null. For example,
        /// Succeeded(5).GetResult&lt;int&gt;() finds 5 under the default key.
        /// </summary>
        public static DtoStatus Succeeded(dynamic result = null)
        {
            DtoStatus ret = new DtoStatus() { EStatus = EStatus.Success };

            if (result != null) ret.AddResult(DEFAULT_RESULT_KEY, result);
                        
            return ret;
        }        
        

        public static DtoStatus GeneralError(string message = null)
        {
            // The object initializer can set the private _message because it runs inside the
            // class.
            return new DtoStatus() { EStatus = EStatus.GeneralError, _message = message };
        }
       

        public static DtoStatus InvalidParameter(string message = null)
        {
            return new DtoStatus() { EStatus = EStatus.InvalidParameter, _message = message };
        }

        /// <summary>
        /// Accepts any EStatus, including Success, in which case IsSuccess is true.
        /// </summary>
        public static DtoStatus Error(EStatus status, string message = null)
        {
            return new DtoStatus() { EStatus = status, _message = message };
        }
    }
}
