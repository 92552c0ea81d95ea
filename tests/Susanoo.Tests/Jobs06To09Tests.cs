using System.Linq;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // Jobs 6-9: build from the shop, the building menu, moving/removing/collecting on the map, soldiers.
    public class Jobs06To09Tests
    {
        const uint TrainingCentre = 106000;

        [Fact]
        public void ShopPurchasePlacedWithOkConstructsTheBuildingAndPaysForIt()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            int objects = Objects(game).Count;
            long materia = data.GetPlayerMateria();
            BuildTrainingCentre(game);
            JsonData added = Objects(game)[objects];
            Assert.Equal(TrainingCentre, (uint)(long)added["master_field_object_id"]);
            Assert.Equal(1, (int)added["field_object_level"]);
            // Level 1 costs 100 materia (master_field_object_level_upgrade 106001).
            Assert.Equal(materia - 100, data.GetPlayerMateria());
            Assert.Equal(materia - 100, (long)game.Host.Server.State.Player["player"]["materia"]);
            Assert.DoesNotContain(UnityEngine.Host.Player.Objects(), o => o.name == "LWFFieldOkCancel" && o.activeSelf);
        }

        static JsonData Objects(Game game)
        {
            return game.Host.Server.State.Player["map"]["objects"];
        }

        // Shop, Army, the second card (training centre), its detail's BUY, then OK on the floating confirmation.
        static void BuildTrainingCentre(Game game)
        {
            int objects = Objects(game).Count;
            OpenShowcase(game, "Army");
            Buy(game, 1);
            game.Fire("fieldOkCancel", "OkPress");
            game.Until(() => Objects(game).Count == objects + 1, 300);
            game.Frames(30);
        }

        // HUD shop button, then a category button of the shop's main screen, as its timeline plays.
        static void OpenShowcase(Game game, string category)
        {
            game.Tap("ui", "btnShopUIMain");
            game.Fire("shop", "ON_SHOW_SHOPMAIN");
            game.Fire("shop", "ON_SHOWbtn" + category);
            game.Press("shop", "_root.windowShop.btn" + category + ".btn");
            game.Fire("shop", "ON_HIDEbtn" + category);
            game.Fire("shop", "COMPLETE_SHOPMAIN");
        }

        // A tap on a card of the showcase strip (cards 313 apart from the strip's origin) opens its detail; BUY there.
        static void Buy(Game game, int card)
        {
            LWF.LWF shop = LwfHost.Find("shop");
            game.Until(() => LwfHost.Buttons("shop").Contains("_root.windowTarget.mc_windowShowcase.btnMc.btn"), 300);
            LWF.Movie strip = shop.Movies().First(m => m.GetFullName() == "_root.windowTarget.mc_windowShowcase.target");
            shop.InputPoint((int)(strip.x + 313 * card), (int)strip.y);
            game.Press("shop", "_root.windowTarget.mc_windowShowcase.btnMc.btn");
            game.Fire("shop", "ON_SHOW_DETAILWINDOW");
            game.Tap("shop", "btnBuyDetailView");
        }
    }
}
