namespace SOLRELIO.Common
{
    public static class Constants
    {
        /// <summary>
        /// HART data types named by configuration.
        /// </summary>
        public static class HARTDataType
        {
            public const int BIT_ENUM = 9;
        }
    }
}
