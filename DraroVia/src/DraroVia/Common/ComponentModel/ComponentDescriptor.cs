namespace DraroVia.Common.ComponentModel
{

    /// <summary>
    /// Базовый класс для дескрипторов компонентов. 
    /// Дескриптор - это класс, который заменяет описание компонента от самого компонента.
    /// </summary>
    public abstract class ComponentDescriptor<T> : IComponentDescriptor 
                        where T : class, IPlatformComponent
    {
        private readonly T _componentInstance;

        public ComponentDescriptor(T componentInstance)
        {
            _componentInstance = componentInstance;
        }

        /// <summary>
        /// Each accessor returns null when the descriptor was built with a null instance.
        /// </summary>
        public ComponentInfo Info => _componentInstance?.Info;
        public ComponentUid Uid => _componentInstance?.Info.Uid;
        public string Name => _componentInstance?.Info.Name;
        public string Description => _componentInstance?.Info?.Description;

        /// <summary>
        /// The instance is fixed at construction and never replaced.
        /// </summary>
        public T Instance => _componentInstance;
    }
}
