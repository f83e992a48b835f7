namespace DraroVia.Common.ComponentModel.Host
{
    /// <summary>
    /// Kinds of hosts a platform component can run in.
    /// </summary>
    public enum ComponentHostType
    {
        /// <summary>
        /// Declaration order fixes the numeric values: Console is 0 and Service is 1.
        /// </summary>
        Console,
        Service
    }
}
