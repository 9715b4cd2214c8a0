/*
 * Reads a portal from its ZDO and checks that the name is cleaned and cut, that the config text
 * sets the type of a ZDO that stores none, and that the info survives a round trip through a
 * ZPackage.
 */
using UnityEngine;
using Xunit;

namespace ValheimPortals.Tests
{
    public class PortalInfoTests
    {
        [Fact]
        public void APortalReadFromItsZdoIsCleanedAndCrossesTheNetworkUnchanged()
        {
            Worlds.Start("[Geral]\nTipoLegado = 2\n");
            ZDO zdo = ZDOMan.instance.CreateNewZDO(new Vector3(1f, 2f, 3f), 0);
            // The angle brackets are removed, leaving "b" plus 40 x's, 41 characters, which are
            // cut to the first 32.
            zdo.Set(PortalInfo.KName, "<b>" + new string('x', 40));
            // The creator ID matches no known player, so the creator name reads as unknown.
            zdo.Set(ZDOVars.s_creator, 42L);

            PortalInfo info = PortalInfo.FromZDO(zdo);
            ZPackage pkg = new ZPackage();
            info.Write(pkg);
            PortalInfo back = PortalInfo.Read(new ZPackage(pkg.GetArray()));

            Assert.Equal("b" + new string('x', 31), info.Name);
            Assert.Equal(PortalType.Guilda, info.Type);
            Assert.Equal(Texts.T("unknown"), info.CreatorName);
            // Strict equivalence requires every field to come back exactly as written.
            Assert.Equivalent(info, back, strict: true);
        }
    }
}
