namespace DraroVia.Common.ComponentModel
{
    /// <summary>
    /// Класс содержит основную информацию о компоненте (подключаемом модуле, динамически загружаемом другими компонентами).
    /// </summary>
    public class ComponentInfo
    {
        /// <summary>
        /// Поле хранит иденфикатор данного компонента (UUID).
        /// </summary>
        public readonly ComponentUid Uid;
        /// <summary>
        /// Имя компонента.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Описание компонента.
        /// </summary>
        public readonly string Description;
        /// <summary>
        /// Отображаемое имя в клиентской части.
        /// </summary>
        public readonly string PresentationName;
        /// <summary>
        /// Если <c>true</c> - данный компонент требуется при старте платформы. 
        /// </summary>
        public readonly bool IsMandatory;

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="uid">Строка с идентификатором компонента.</param>
        /// <param name="typeName">Имя компонента.</param>
        /// <param name="description">Описание компонента.</param>
        public ComponentInfo(string uid, string typeName, string presentationName = null, string description = null, bool isMandatory = false)
        {
            // Uid always holds a new ComponentUid built from uid, whatever that string contains.
            Uid = new ComponentUid(uid);
            Name = typeName;
            Description = description;
            // With no presentation name, the client shows Name. For example, typeName "Logger"
            // with presentationName null gives PresentationName "Logger". An empty string is kept
            // as it is.
            PresentationName = presentationName ?? Name;
            IsMandatory = isMandatory;
        }

    }
}
