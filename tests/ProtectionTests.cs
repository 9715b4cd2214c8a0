/*
 * Checks that digging within the config's protection radius of a portal is refused to other
 * players but allowed to its owner, to admins, and to anyone outside the radius.
 */
using Xunit;

namespace ValheimPortals.Tests
{
    public class ProtectionTests
    {
        [Fact]
        public void GroundNearAnotherPlayersPortalIsProtectedButNotFromItsOwnerOrAnAdmin()
        {
            var w = Worlds.Start("[Protecao]\nRaioDeProtecao = 10\n");
            w.Play("Owner");
            w.Build("Gate", 0f, 0f);
            Assert.True(w.Dig(5f, 0f));

            w.Play("Me");
            w.TakeMessages();
            // At 5 units, inside the radius of 10, Me is refused with protect_terrain; at 15 units
            // the dig is allowed.
            Assert.False(w.Dig(5f, 0f));
            Assert.Equal(Texts.T("protect_terrain"), w.Last());
            Assert.True(w.Dig(15f, 0f));

            w.SetAdmin(true);
            Assert.True(w.Dig(5f, 0f));
        }
    }
}
