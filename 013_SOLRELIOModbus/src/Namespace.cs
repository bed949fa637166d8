namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Fixed namespace indexes that identify which address space an item belongs to.
    /// </summary>
    public class Namespace
    {
        /// <summary>
        /// Namespace Index
        /// </summary>
        public static readonly int FDA = 10;

        /// <summary>
        /// Namespace Index
        /// </summary>
        public static readonly int Modbus = 2;

        /// <summary>
        /// Namespace index
        /// </summary>
        public static readonly int Connection = 4;
    }
}
