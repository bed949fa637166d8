// Replaces the OPC .NET API (only the members this project calls): Opc.Cpx.ComplexTypeCache.
namespace Opc.Cpx
{
    /// <summary>Holds the server complex-type lookups go to; nothing here looks types up.</summary>
    public static class ComplexTypeCache
    {
        public static Opc.Da.Server Server { get; set; }
    }
}
