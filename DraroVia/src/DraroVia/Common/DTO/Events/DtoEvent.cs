using static System.Net.Mime.MediaTypeNames;
using DraroVia.DTO;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DraroVia.Common.DTO.Events
{
    /// <summary>
    /// Общие логовые сообщения DtoEvent.EventCode
    /// Выбраны из белого диапаза 1-127 тат как остальные коды должены зависить от конкретного приложения. 
    /// И кол-во сообщений должно быть небольшим
    /// </summary>
    public enum ECommonLogEvents : ulong
    {
        /// <summary>
        /// Общая ошибка
        /// </summary>
        GeneralError = 0,

        /// <summary>
        /// Общее предупреждение
        /// </summary>
        GeneralWarning = 1
    }

    /// <summary>
    /// Numbers do not rank seriousness: Information (4) is above Error (2), so do not compare
    /// severities numerically.
    /// </summary>
    public enum ELogEventSeverity : int
    {
        /// <summary>
        /// Неизвестно
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Предупреждение
        /// </summary>
        Warning = 1,

        /// <summary>
        /// Ошибка
        /// </summary>
        Error = 2,

        /// <summary>
        /// Критическая информациия - возможно в системе произошла нештатная ситуация, требующая ручного разбора.
        /// </summary>
        CriticalInfo = 3,

        /// <summary>
        /// Информация - сообщает о работе системы, не содержит отклонений
        /// </summary>
        Information = 4
    }

    
    /// <summary>
    /// Событие приложения, которое будет передаваться между сервисами/логгерами
    /// </summary>
    public class DtoEvent : DtoBase
    {
        public long DateUtc { get; set; }

        /// <summary>
        /// Shares ulong with ECommonLogEvents, so those codes convert without loss.
        /// </summary>
        public ulong EventCode { get; set; }

        public ELogEventSeverity Severity { get; set; }

        public DtoEventSourceIdentity SourceIdentity { get; set; }

        public List<DtoEventParameter> Parameters { get; set; }
        public DtoEventMessage Message { get; set; }
    }

    /// <summary>
    /// Adds no members. Equality is by Name and Value as in DtoNamedParameter.
    /// </summary>
    public class DtoEventParameter : DtoNamedParameter
    {

    }

    /// <summary>
    /// Сведения о приложении, произведшем событие
    /// </summary>
    public class DtoEventSourceIdentity : DtoBase
    {
        
        public string Name { get; set; }

        /// <summary>
        /// There is no parameterless constructor; the uid is handed to DtoBase.
        /// </summary>
        public DtoEventSourceIdentity(string uid, string name)
            : base(uid)
        {            
            Name = name;
        }

        /// <summary>
        /// Identity is by Uid alone, compared ordinally. Name is ignored, and two null Uids are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            DtoEventSourceIdentity en = obj as DtoEventSourceIdentity;
            if (en == null) return false;

            return string.Equals(en.Uid, this.Uid);
        }        

        /// <summary>
        /// A null Uid hashes to 0, which keeps the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Uid?.GetHashCode() ?? 0;
        }
    }

    public class DtoEventResolveInfo : DtoBase
    {
        public string CallerUid { get; set; }
        public string CallerName { get; set; }
        public DateTime DateTimeUtc { get; set; }
    }

    public class DtoEventInfo
    {
        /// <summary>
        /// Starts with an empty event, so Event is not null by default.
        /// </summary>
        public DtoEvent Event { get; set; } = new DtoEvent();
        /// <summary>
        /// Any non-null ResolveStatus counts as resolved; setting it back to null makes the event
        /// unresolved.
        /// </summary>
        public bool IsResolved
        {
            get { return ResolveStatus != null; }
        }

        /// <summary>
        /// Информация о взятом в работу событии
        /// </summary>
        public DtoEventResolveInfo ResolveStatus { get; set; } = null;

        /// <summary>
        /// Dereferences t, so converting a null DtoEventInfo throws.
        /// </summary>
        public static implicit operator DtoEvent(DtoEventInfo t)
        {
            return t.Event;
        }

    }

    /// <summary>
    /// Информация о логовом сообщении, хранящаяся в типовом сообщении. 
    /// </summary>
    public class DtoEventMessage
    {
        public string MessageId { get; set; }

        /// <summary>
        /// шаблон сообщения в формате string.Format(...)
        /// </summary>
        public string MessageTemplate { get; set; }

        /// <summary>
        /// Количество параметров в сообщении
        /// </summary>
        public int MessageParamsCount { get; set; }
    }
}
