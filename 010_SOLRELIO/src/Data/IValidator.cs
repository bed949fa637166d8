using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Checks user values; built by type name from the configuration's validatorSection.
    /// </summary>
    public interface IValidator
    {
        IDevice Device { get; set; }

        void InitializeValidator();
    }
}
