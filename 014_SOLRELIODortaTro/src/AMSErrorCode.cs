namespace SOLRELIO.DortaTro
{
   /// <summary>
   /// AMS OPC server result codes: the Int32 HRESULTs (ResultID.Code) widened to long, as the
   /// OPCProxyServer methods return them.
   /// </summary>
   public class AMSErrorCode
   {
      public const long WRITE_ACCESS_DENIED_ERROR = -2147024891;
      public const long COMM_ERROR_CODE = -2147160061; // 0x8004F003
      public const long HART_RAWCOMMAND_WRITE_ACCESS_DENIED_ERROR = -2147024891; // 0x80070005
      public const long HART_RAWCOMMAND_COMM_ERROR = -1073479673; // 0xC0040007
      public const long HART_RAWCOMMAND_COMM_ERROR1 = -2147160061;
      public const long HART_RAWCOMMAND_COMM_ERROR2 = -2147160060;
   }
}
