/*
 * Exercises favourites, which are portals starred with a right click on their map pin. Favourites
 * are reached with number keys or with rows in a side panel. A setting can switch them off.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimPortals.Tests
{
    public class FavoritesTests
    {
        [Fact]
        public void ARightClickStarsAPinThatKeyOneThenTravelsTo()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            w.Build("Far", 100f, 0f);
            w.Enter("Home");
            Assert.Contains(Texts.T("fav_empty"), w.FavoriteRows());

            // A right click toggles the star: the label gains a "* " prefix and the portal joins
            // the favourite rows.
            w.Click("Far", right: true);
            Assert.Equal(Texts.T("fav_added", "Far"), w.Last());
            Assert.Contains("* Far [Public]", w.Labels());
            Assert.Contains("Far", w.FavoriteRows());

            // Alpha1 picks the first favourite, which moves the player to Far at x 100.
            w.Key(KeyCode.Alpha1);
            Assert.Equal(100f, w.Me.transform.position.x);

            w.Wait(1f);
            w.Enter("Far");
            w.Click("Far", right: true);
            Assert.Equal(Texts.T("fav_removed", "Far"), w.Last());
            // Once unstarred, the current portal shows "- here" without the star, and the panel
            // falls back to fav_empty.
            Assert.Contains("Far [Public] - here", w.Labels());
            Assert.Contains(Texts.T("fav_empty"), w.FavoriteRows());
        }

        [Fact]
        public void APanelRowTravelsAndTheSettingTurnsFavouritesOff()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            w.Build("Far", 100f, 0f);
            w.Enter("Home");
            w.Click("Home", right: true);
            w.Click("Far", right: true);

            // The row of the portal the player stands at is marked with map_here.
            Assert.Contains(w.FavoriteRows(), r => r.StartsWith("Home") && r.Contains(Texts.T("map_here")));
            // Rows are numbered from 1 in starring order: row 1 is Home at x 0 and row 2 is Far at
            // x 100.
            Assert.True(w.ClickFavorite(1));
            Assert.Equal(0f, w.Me.transform.position.x);
            Assert.True(w.ClickFavorite(2));
            Assert.Equal(100f, w.Me.transform.position.x);

            // With favourites off, the panel is empty and right clicks give no message. Home's
            // stored star is no longer shown in the labels.
            Plugin.AllowFavorites.Value = false;
            w.Wait(1f);
            w.Enter("Far");
            Assert.Empty(w.FavoriteRows());
            w.TakeMessages();
            w.Click("Home", right: true);
            Assert.Empty(w.TakeMessages());
            Assert.Equal(new[] { "Far [Public] - here", "Home [Public]" }, w.Labels());
        }
    }
}
