/*
 * Closing a started rig raises, counted from the rig's event count taken just before Close,
 * DisconnectComponents first and ComponentsDisconnected last, and leaves the core without a
 * camera.
 */
using System.Linq;
using Xunit;
using EventTypes = LanviZa.MeldatroConstants.EventTypes;

namespace Enterprise.Tests.Part027
{
    [Collection("ElbeRen singletons")]
    public class CloseTests
    {
        [Fact]
        public void CloseShutsTheCoreDownBetweenItsTwoEvents()
        {
            using (MeldatroRig rig = new MeldatroRig())
            {
                int from = rig.Count;
                rig.Close();
                var events = rig.Events.Skip(from).ToList();
                Assert.Equal(EventTypes.DisconnectComponents, events.First());
                Assert.Equal(EventTypes.ComponentsDisconnected, events.Last());
                Assert.Null(rig.Api.TheMeldatroCore.TheMicroscopeCamera);
            }
        }
    }
}
