using SOLRELIO.Network;
using SOLRELIO.UI;

namespace MeterVerification
{
    /// <summary>
    /// The controller of the verification wizard (MethodWidget): its pages' items, controls,
    /// operations and mediators.
    /// </summary>
    public class MethodWidgetController : WidgetController
    {
        public MethodWidgetController(IDevice device) : base(device)
        {
        }
    }
}
