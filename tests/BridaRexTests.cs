using BridaRex;
using Xunit;

namespace MeterVerification.Tests
{
    public class BridaRexTests
    {
        [Fact]
        public void StopServiceReportsFailureWithMessageWhenTheServiceCannotBeControlled()
        {
            // No service manager answers for this name here: the call returns false and keeps the reason.
            Assert.False(ServiceManager.StopService("LantaRo", 1000));
            Assert.False(string.IsNullOrEmpty(ServiceManager.LastErrorMessage));
        }
    }
}
