namespace AccountProvider.Linux.LocalizationResources {
    /// <summary>
    ///  Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Error {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Error() {
        }
        
        /// <summary>
        ///  Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AccountProvider.Linux.LocalizationResources.Error", typeof(Error).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///  обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Не удалось изменить адрес электронной почты, связанный с учётной записью {0}..
        /// </summary>
        internal static string ERR_MSG_CHANGE_EMAIL_FAILED {
            get {
                return ResourceManager.GetString("ERR_MSG_CHANGE_EMAIL_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Не удалось изменить полное имя, связанное с учётной записью {0}..
        /// </summary>
        internal static string ERR_MSG_CHANGE_FULL_NAME_FAILED {
            get {
                return ResourceManager.GetString("ERR_MSG_CHANGE_FULL_NAME_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Метод запроса входа не поддерживается.
        /// </summary>
        internal static string ERR_MSG_CHANGE_PASSWORD_FAILED {
            get {
                return ResourceManager.GetString("ERR_MSG_CHANGE_PASSWORD_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Не удалось изменить имя учётной записи {0} на {1}..
        /// </summary>
        internal static string ERR_MSG_CHANGE_USER_NAME_FAILED {
            get {
                return ResourceManager.GetString("ERR_MSG_CHANGE_USER_NAME_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Недопустимый идентификатор пользователя. Ожидается учетная запись от &apos;{0}&apos; системы. Но вы используете &apos;{1}&apos; систему для входа. Обратитесь к администратору..
        /// </summary>
        internal static string ERR_MSG_INVALID_USER_IDENTITY {
            get {
                return ResourceManager.GetString("ERR_MSG_INVALID_USER_IDENTITY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Не удалось создать учётную запись пользователя {0}..
        /// </summary>
        internal static string ERR_MSG_USER_CREATION_FAILED {
            get {
                return ResourceManager.GetString("ERR_MSG_USER_CREATION_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Учетная запись с таким именем уже существует...
        /// </summary>
        internal static string ERR_MSG_USER_NAME_EXISTS {
            get {
                return ResourceManager.GetString("ERR_MSG_USER_NAME_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Ищет локализованную строку, похожую на Выбранное имя используется системой..
        /// </summary>
        internal static string ERR_MSG_USER_NAME_IN_USE {
            get {
                return ResourceManager.GetString("ERR_MSG_USER_NAME_IN_USE", resourceCulture);
            }
        }
    }
}
