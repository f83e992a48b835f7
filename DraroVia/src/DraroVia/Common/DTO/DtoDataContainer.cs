using DraroVia.DTO;
using System;

namespace DraroVia.Common.DTO
{
    /// <summary>
    /// Объект - контейнер, содержащий в себе данные (data), например сериализованный Dto-объект.
    /// Предназначен для передачи данных через бинарный протокол (например Google Protobuf)
    /// </summary>
    [Serializable]
    public class DtoDataContainer : DtoBase
    {
        public DtoDataContainer() { }

        /// <summary>
        /// The uid goes to the DtoBase constructor, and data is stored as given, without copying or
        /// checks.
        /// </summary>
        public DtoDataContainer(string uid, byte[] data)
            : base(uid)
        {
            Data = data;
        }

        public byte[] Data { get; set; }
    }
}
