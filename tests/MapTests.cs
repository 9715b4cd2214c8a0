using System.Linq;
using Xunit;

namespace ValheimPortals.Tests
{
    public class MapTests
    {
        [Fact]
        public void WalkingIntoAPortalOpensTheMapWithThePortalsOpenToThePlayer()
        {
            var w = Worlds.Start();
            w.Become("Other");
            w.Build("Far", 100f, 0f);
            w.Build("Mine", 50f, 50f);
            Plugin.LegacyType.Value = (int)PortalType.Pessoal;
            w.Become("Me");
            Plugin.LegacyType.Value = (int)PortalType.Publico;
            w.Build("Home", 0f, 0f);
            w.ZdoOf("Mine").Set(PortalInfo.KType, (int)PortalType.Pessoal);
            w.TakeMessages();

            w.Enter("Home");

            Assert.Equal(new[] { "Far [Public]", "Home [Public] - here" }, w.Pins.Select(p => p.m_name).OrderBy(n => n));
            Assert.Equal(Texts.T("map_hint_fav"), w.Last());
        }
    }
}
