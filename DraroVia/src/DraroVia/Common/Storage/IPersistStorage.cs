namespace DraroVia.Common.Storage
{
    /// <summary>
    /// Persistent storage of serialized objects, each kept under its uid.
    /// </summary>
    public interface IPersistStorage
    {
        /// <summary>
        /// Returns the serialized object stored under <paramref name="uid"/>, or null if there is none.
        /// </summary>
        string ReadObject(string uid);

        /// <summary>
        /// Stores the serialized object under <paramref name="uid"/>, replacing any previous one.
        /// </summary>
        void WriteObject(string uid, string data);
    }
}
