// Replaces the OPC .NET API (only the members this project calls): OpcCom.Factory.
namespace OpcCom
{
    /// <summary>
    /// Selects COM-based servers. There is no COM here: Opc.Da.Server built with this factory
    /// connects in-process to the simulated AMS OPC server (AmsSimulation.SimulatedAmsServer).
    /// </summary>
    public class Factory
    {
    }
}
