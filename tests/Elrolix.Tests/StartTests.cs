using System.Linq;
using Xunit;

namespace Elrolix.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitLoadsTheContentAndSignsTheDeviceIn()
        {
            using var host = new SdkHost();

            Assert.True(host.Ready.Success, host.Ready.Error?.Message);
            Assert.Equal(1, host.Ready.DeployVersion);
            Assert.Empty(Controller.GetErrors());
            Assert.NotEmpty(LiveOps.GameEvents.GetActiveEvents());
            Assert.False(string.IsNullOrEmpty(Auth.GetUserId()));
        }

        [Fact]
        public void InitAgainstAServerThatIsNotThereEndsWithAStorageError()
        {
            using var host = new SdkHost(serverUp: false);

            Assert.False(host.Ready.Success);
            Assert.Contains(Controller.GetErrors(), e => e.Type == Controller.PreparationType.Storage);
        }
    }
}
