/*
 * Drives the portal editor through its UI controls and checks what is saved to the portal ZDO.
 * Only the builder can open it, and a guild type is refused to a player with no guild.
 */
using Xunit;

namespace ValheimPortals.Tests
{
    public class EditorTests
    {
        [Fact]
        public void TheBuilderEditsNameTypeColourAndIcon()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Gate", 0f, 0f);
            w.Build("Yard", 40f, 0f);

            Assert.True(w.Edit("Gate"));
            Assert.True(w.Editor);
            // The angle brackets are expected to be stripped, leaving "North Gate".
            w.Ui("NameInput", "North <Gate>");
            w.Ui(Texts.T("type_personal"));
            w.Ui("HexInput", "#00ff80");
            // After the hex entry, the R field is set to 16, which is 0x10, so the saved colour is
            // #10FF80 in upper case.
            w.Ui("R", "16");
            w.Ui("Icon1");
            w.Ui(Texts.T("ui_ok"));

            Assert.False(w.Editor);
            PortalInfo info = PortalInfo.FromZDO(w.ZdoOf("Gate"));
            Assert.Equal(("North Gate", PortalType.Pessoal, "#10FF80", "pin:Icon1"), (info.Name, info.Type, info.Color, info.Icon));
            PortalInfo other = PortalInfo.FromZDO(w.ZdoOf("Yard"));
            // Only the edited portal changes; Yard keeps its name and the default Publico type.
            Assert.Equal(("Yard", PortalType.Publico), (other.Name, other.Type));
        }

        [Fact]
        public void OthersCannotOpenItAndAGuildTypeNeedsAGuild()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Gate", 0f, 0f);
            w.SetType("Gate", PortalType.Guilda);

            w.Edit("Gate");
            w.Ui("NameInput", "Renamed");
            // OK on a Guilda portal by a player with no guild shows ui_need_guild, keeps the
            // editor open and leaves the name unsaved.
            w.Ui(Texts.T("ui_ok"));
            Assert.Equal(Texts.T("ui_need_guild"), w.Last());
            Assert.True(w.Editor);
            Assert.Equal("Gate", PortalInfo.FromZDO(w.ZdoOf("Gate")).Name);
            w.Key(UnityEngine.KeyCode.Escape);
            Assert.False(w.Editor);

            w.Play("Other");
            // A player other than the builder gets "$piece_noaccess" and no editor.
            w.Edit("Gate");
            Assert.False(w.Editor);
            Assert.Equal("$piece_noaccess", w.Last());
        }
    }
}
