/*
 * Drives the game's shop, crates, coupons and store purchases through GameHost taps and waits,
 * against the in-process PlayFabServer, then checks both the screen text and the server's copy of
 * the account (currencies, inventory, user and read-only data). Each test starts with
 * StartVeteran, which resets the server, lets a first start create the only account, seeds it, and
 * starts the game again on the same folder so that the second login reads the seeded progress.
 * Uses counts copies of an item, Active turns presence into a name or null, and OpenCrate steps
 * through a rewards popup. A fixed wait follows each tap so the game's frames and server calls can
 * finish before anything is asserted.
 */
using System;
using System.IO;
using System.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

// The shop, crates and rewards, reached the way a player does: the main menu's shop button, its tabs and buy buttons.
public class ShopTests
{
    // A returning player past the tutorial and the campaign (so the shop button is shown): a first login makes the account,
    // the server then holds the player's progress, and the game starts again on the same device.
    static PlayFabAccount StartVeteran(Action<PlayFabAccount> server = null)
    {
        // Reset empties the server so that Single below sees only the account this start creates;
        // accounts left over from another test would make it throw.
        PlayFabServer.Reset();
        // A new GUID folder on each call gives every test its own device, so no local save from
        // another test carries over.
        string folder = Path.Combine(Path.GetTempPath(), "shop-test-" + Guid.NewGuid().ToString("N"));
        GameHost.Start(folder);
        GameHost.Wait(20f);
        // Single throws on zero accounts or on more than one, so a first login that failed or
        // doubled ends the test here.
        PlayFabAccount account = PlayFabServer.Accounts.Single();
        account.DisplayName = "Shopper";
        account.Statistics["Rating"] = 1000;
        account.UserData["TipsData"] = "{\"campaignStageIndex\":5,\"campaignCompleted\":true,\"firstDeckObtained\":true,\"activateNotificationsShowed\":true,\"ratedGameFlag\":true,\"menusViewed\":{\"Shop\":true,\"Battle\":true}}";
        // The 100 gems are the base that later sums start from: for example,
        // SpareDuplicatesAreSoldForGemsAtLogin expects 100 + 4 × 5 = 120.
        account.Currencies["C2"] = 100;
        // The callback runs after the default seed and before the second start, so it can override
        // any value above (for example C1 = 50) before the game reads it.
        server?.Invoke(account);
        // The same folder makes this a returning start, which logs in to the account seeded above.
        GameHost.Start(folder);
        GameHost.Wait(20f);
        return account;
    }

    static void OpenShop()
    {
        GameHost.Tap("shopButton");
        // The wait lets the shop menu open before a test taps its tabs or buttons.
        GameHost.Wait(1f);
    }

    /// <summary>
    /// Sums RemainingUses over every inventory entry with that id and counts an entry with no uses
    /// value as one copy: entries with 2 and null give 3. An item the account doesn't hold gives 0.
    /// </summary>
    static int Uses(PlayFabAccount account, string itemId) =>
        account.Inventory.Where(i => i.ItemId == itemId).Sum(i => i.RemainingUses ?? 1);

    /// <summary>
    /// Returns the name when GameHost finds the object and null otherwise, so Assert.Null and
    /// Assert.NotNull read as checks on whether the object is shown.
    /// </summary>
    static string Active(string name) => GameHost.Find(name) == null ? null : name;

    // Taps a crate, then the opened crate until its popup closes (each reward, all rewards, close); returns what it showed.
    static string OpenCrate(string crate)
    {
        GameHost.Tap(crate);
        GameHost.Wait(2f);
        // The screen is captured straight after the first tap, so the returned text includes the
        // first reward shown as well as the later ones.
        string shown = GameHost.Screen();
        // The loop stops once the popup is gone and is capped at six taps, so a popup that never
        // closes ends the loop and fails the assertion below instead of hanging. Each screen is
        // appended, so callers can search every reward shown.
        for (int i = 0; i < 6 && Active("rewardsPopup(Clone)") != null; i++)
        {
            GameHost.Tap("crateSpritesHolder");
            GameHost.Wait(2f);
            shown += GameHost.Screen();
        }
        Assert.Null(Active("rewardsPopup(Clone)"));
        return shown;
    }

    [Fact]
    public void ShopShowsEachTabWithTheServersStores()
    {
        StartVeteran();
        OpenShop();
        Assert.Contains("menuTitle: \"Crates\"", GameHost.Screen());
        Assert.Contains("itemName: \"Basic crate\"", GameHost.Screen());
        Assert.Contains("100 <sprite name=Gold>", GameHost.Screen());

        // titles and shown pair by index with tabButtons0 to tabButtons6. The cosmetic's name is
        // read from the localization at run time, and the coupon tab is recognised by its input
        // field's name rather than by an item.
        string[] titles = { "Crates", "Special offers", "Daily cards", "Cosmetics", "Coins", "Tickets", "Coupon" };
        string[] shown = { "Basic crate", "Crate bundle", "Berzerker", I2.Loc.LocalizationManager.GetTranslation("Cosmetic_Name/Badge_Skull"), "Bag of coins", "Pack of tickets", "couponInput" };
        for (int tab = 0; tab < titles.Length; tab++)
        {
            GameHost.Tap("tabButtons" + tab);
            GameHost.Wait(0.5f);
            string screen = GameHost.Screen();
            Assert.Contains("menuTitle: \"" + titles[tab] + "\"", screen);
            Assert.Contains(shown[tab], screen);
        }
        // the daily store (DailyStore1 in the title data) has 8 cards for the cards tab
        GameHost.Tap("tabButtons2");
        GameHost.Wait(0.5f);
        // Counts only lines whose trimmed text is exactly the prefab name, which gives one line
        // per card object on screen.
        Assert.Equal(8, GameHost.Screen().Split('\n').Count(l => l.Trim() == "shopCardPrefab(Clone)"));
    }

    [Fact]
    public void BuyingACrateWithCoinsOpensIt()
    {
        PlayFabAccount account = StartVeteran();
        int ogryns = Uses(account, "IA_Ogryn");
        OpenShop();
        // The first item in the crates tab is the basic crate, priced at 100 gold as the check
        // above shows.
        GameHost.Tap("shopItemsPrefab(Clone)/buttonNormal");
        GameHost.Wait(2f);

        // The account starts with 500 coins (APurchaseWithRealMoney… still sees 500 after a
        // cancelled purchase), so buying the 100-coin crate leaves 400.
        Assert.Equal(400, account.Currencies["C1"]);
        Assert.DoesNotContain(account.Inventory, i => i.ItemId == "crate_basic");   // bought and opened on the server
        // Compared with the count before buying, because the account may already hold Ogryns after
        // the start.
        Assert.Equal(ogryns + 1, Uses(account, "IA_Ogryn"));
        Assert.Contains("rewardsPopup(Clone)", GameHost.Screen());
    }

    [Fact]
    public void BuyingTheCrateBundleOpensOneCrateAndKeepsTheOther()
    {
        PlayFabAccount account = StartVeteran();
        OpenShop();
        GameHost.Tap("tabButtons1");
        GameHost.Wait(0.5f);
        GameHost.Tap("buttonNormal");
        GameHost.Wait(2f);
        // The bundle leaves 100 of the 500 starting coins, so it costs 400.
        Assert.Equal(100, account.Currencies["C1"]);
        Assert.Equal(1, Uses(account, "crate_basic"));
        // For one basic crate, two taps reach the "Your rewards" view (see
        // OpeningAnOwnedCrateShowsEachRewardThenAll), and the third tap closes the popup.
        for (int i = 0; i < 3; i++)
        {
            GameHost.Tap("crateSpritesHolder");
            GameHost.Wait(2f);
        }
        Assert.Null(Active("rewardsPopup(Clone)"));
        Assert.Contains("coinsText: \"100\"", GameHost.Screen());

        // the other crate waits in the crates tab, to open without paying, when the player comes back to the shop
        GameHost.Tap("MainMenuButtons/battleButton");
        GameHost.Wait(1f);
        OpenShop();
        Assert.Contains("priceText: \"Open\"", GameHost.Screen());
        Assert.Contains("countText: \"1\"", GameHost.Screen());
    }

    [Fact]
    public void ACrateCostingMoreThanThePlayersCoinsCannotBeBought()
    {
        // 50 coins is less than the crate's price of 100.
        PlayFabAccount account = StartVeteran(a => a.Currencies["C1"] = 50);
        OpenShop();
        // The inactive sprite is shown because the player can't afford the crate. The tap that
        // follows checks that the button still does nothing.
        Assert.NotNull(Active("shopItemsPrefab(Clone)/buttonNormal/inactiveSprite"));
        GameHost.Tap("shopItemsPrefab(Clone)/buttonNormal");
        GameHost.Wait(2f);
        Assert.Equal(50, account.Currencies["C1"]);
        Assert.DoesNotContain(account.Inventory, i => i.ItemId == "crate_basic");
        Assert.Null(Active("rewardsPopup(Clone)"));
    }

    [Fact]
    public void OpeningAnOwnedCrateShowsEachRewardThenAll()
    {
        // The crate is granted between the two starts, so the second login finds it owned and the
        // shop offers it as "Open" instead of at a price.
        PlayFabAccount account = StartVeteran(a => PlayFabServer.Grant(a, "crate_basic"));
        int ogryns = Uses(account, "IA_Ogryn");
        OpenShop();
        Assert.Contains("priceText: \"Open\"", GameHost.Screen());
        GameHost.Tap("shopItemsPrefab(Clone)/buttonNormal");
        GameHost.Wait(2f);
        Assert.Contains("\"" + I2.Loc.LocalizationManager.GetTranslation("Card_FullName/SOH_Legionary") + "\"", GameHost.Screen());
        GameHost.Tap("crateSpritesHolder");
        GameHost.Wait(2f);
        GameHost.Tap("crateSpritesHolder");
        GameHost.Wait(2f);
        Assert.Contains("title: \"Your rewards\"", GameHost.Screen());
        Assert.Equal(ogryns + 1, Uses(account, "IA_Ogryn"));
        Assert.DoesNotContain(account.Inventory, i => i.ItemId == "crate_basic");
        // Opening an owned crate spends nothing: the balance is still the starting 500.
        Assert.Equal(500, account.Currencies["C1"]);
    }

    [Fact]
    public void BuyingADailyCardAndACosmeticWithGems()
    {
        // 200 gems covers both purchases: 20 for the daily card leaves 180, then 100 for the
        // cosmetic leaves 80.
        PlayFabAccount account = StartVeteran(a => a.Currencies["C2"] = 200);
        OpenShop();
        GameHost.Tap("tabButtons2");
        GameHost.Wait(0.5f);
        GameHost.Tap("shopCardPrefab(Clone)");
        GameHost.Wait(1f);
        Assert.Contains("20 <sprite name=Gems>", GameHost.Screen());
        GameHost.Tap("buyButton");
        GameHost.Wait(1f);
        Assert.Contains("ownedText: \"Owned: 1\"", GameHost.Screen());
        Assert.Equal(1, Uses(account, "WE_Berzerker"));
        Assert.Equal(180, account.Currencies["C2"]);

        // Tapping the shade closes the card's detail view so that the tab buttons can be tapped
        // again.
        GameHost.Tap("menuShade");
        GameHost.Wait(0.5f);
        GameHost.Tap("tabButtons3");
        GameHost.Wait(0.5f);
        GameHost.Tap("shopCardPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Tap("buyButton");
        GameHost.Wait(2f);
        Assert.Contains(account.Inventory, i => i.ItemId == "Badge_Skull");
        Assert.Equal(80, account.Currencies["C2"]);
        Assert.Contains("priceInfoText: \"You have all copies\"", GameHost.Screen());   // owned now: cannot buy it twice
        Assert.Contains("gemsText: \"80\"", GameHost.Screen());
    }

    [Fact]
    public void TheFreeLoginBonusCrateGivesItsPrizeOnceADay()
    {
        PlayFabAccount account = StartVeteran();
        Assert.NotNull(Active("loginCrate/crateLight"));                                    // ready to open
        string shown = OpenCrate("loginCrate");
        Assert.Contains("Berzerker", shown);
        Assert.Equal(1, Uses(account, "WE_Berzerker"));
        Assert.Null(Active("loginCrate/crateLight"));                                       // the next one is a day away
        // The second tap on the unlit crate must grant nothing more, which the unchanged Berzerker
        // count below confirms.
        OpenCrate("loginCrate");
        Assert.Equal(1, Uses(account, "WE_Berzerker"));
    }

    [Fact]
    public void TheDailyQuestCrateOpensAfterThreeVictories()
    {
        // Three recorded victories make the quest crate ready, and opening it sets the counter
        // back to 0.
        PlayFabAccount account = StartVeteran(a => a.ReadOnlyData["DailyCounters"] = "{\"DailyQuestVictories\":3}");
        string shown = OpenCrate("questCrate");
        Assert.Contains("Devourer", shown);
        Assert.Equal(1, Uses(account, "WE_Devourer"));
        Assert.Contains("\"DailyQuestVictories\":0", account.ReadOnlyData["DailyCounters"]);
    }

    // Early in the campaign (no login crate yet) the menu lifts the other crates once: opening one leaves them in place.
    [Fact]
    public void EarlyInTheCampaignAnOpenedCrateLeavesTheQuestCrateInPlace()
    {
        StartVeteran(a =>
        {
            // XP 150 gives the level-up reward (see TheLevelUpCrateThenTheAchievementCrate), which
            // is shown as assortedCrate. Campaign stage 2 and no campaignCompleted flag place the
            // player early in the campaign.
            a.Statistics["Xp"] = 150;
            a.ReadOnlyData["DailyCounters"] = "{\"DailyQuestVictories\":3}";
            a.UserData["TipsData"] = "{\"campaignStageIndex\":2,\"firstDeckObtained\":true,\"activateNotificationsShowed\":true,\"menusViewed\":{\"Shop\":true,\"Battle\":true}}";
        });
        // The position is recorded before opening; equality afterwards shows that opening the
        // other crate didn't move the quest crate.
        Vector3 questCrate = GameHost.Find("questCrate").transform.position;
        OpenCrate("assortedCrate");
        Assert.Equal(questCrate, GameHost.Find("questCrate").transform.position);
    }

    [Fact]
    public void TheLevelUpCrateThenTheAchievementCrate()
    {
        PlayFabAccount account = StartVeteran(a => a.Statistics["Xp"] = 150);
        Assert.Contains("mainTextLoc: \"" + I2.Loc.LocalizationManager.GetTranslation("MainMenu/General/LevelReward") + "\"", GameHost.Screen());
        OpenCrate("assortedCrate");
        Assert.Equal(1, Uses(account, "WE_Centurion"));
        Assert.Contains("\"currentLevel\":2", account.ReadOnlyData["LevelData"]);

        // the finished campaign's achievement is next
        Assert.Contains("subText: \"" + I2.Loc.LocalizationManager.GetTranslation("Achievements/Campaign/name") + "\"", GameHost.Screen());
        // The same assortedCrate object then carries the next pending reward, here the campaign
        // achievement's.
        OpenCrate("assortedCrate");
        Assert.Equal(1, Uses(account, "WE_Rampager"));
        Assert.Contains("{\"id\":\"Campaign\",\"rank\":1}", account.ReadOnlyData["AchievementsData"]);
    }

    [Fact]
    public void TheSeasonCrateThenThePromoCrate()
    {
        PlayFabAccount account = StartVeteran(a =>
        {
            // RatingA 1300 places the player in a league that earns a prize, so the season crate
            // is shown first.
            a.Statistics["RatingA"] = 1300;   // last season's rating: a league with a prize
            a.ReadOnlyData["AchievementsData"] = "[{\"id\":\"Campaign\",\"rank\":3}]";
            a.ReadOnlyData["UserPromotions"] = "{\"promotionsData\":[{\"promotionId\":\"spring\",\"redeemed\":false}]}";
        });
        Assert.Contains("mainTextLoc: \"" + I2.Loc.LocalizationManager.GetTranslation("MainMenu/Season/SeasonPrize") + "\"", GameHost.Screen());
        OpenCrate("assortedCrate");
        Assert.Equal(1, Uses(account, "WE_Destroyer"));
        Assert.Contains("\"LastSeasonPrize\":1", account.ReadOnlyData["PlayerSeason"]);

        Assert.Contains("mainTextLoc: \"" + I2.Loc.LocalizationManager.GetTranslation("MainMenu/Promo/PromoTitle-spring") + "\"", GameHost.Screen());
        OpenCrate("assortedCrate");
        Assert.Contains(account.Inventory, i => i.ItemId == "Cardback_Red");
        Assert.Contains("\"redeemed\":true", account.ReadOnlyData["UserPromotions"]);
        // Once the season and promo rewards are taken, no assorted crate is left to show.
        Assert.Null(Active("assortedCrate"));
    }

    [Fact]
    public void RedeemingACouponAndAnEmptyCode()
    {
        PlayFabAccount account = StartVeteran();
        OpenShop();
        GameHost.Tap("tabButtons6");
        GameHost.Wait(0.5f);
        // An empty code gets the same refusal as an invalid one and opens no rewards popup.
        GameHost.Tap("okButton");                 // no code typed
        GameHost.Wait(2f);
        Assert.Contains("messageText: \"This coupon is not valid\"", GameHost.Screen());
        Assert.Null(Active("rewardsPopup(Clone)"));
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);

        GameHost.Type("couponInput", "WELCOME");
        // OpenCrate submits the typed code and steps through the rewards, which include the
        // Butcher card.
        Assert.Contains("Butcher", OpenCrate("okButton"));

        // the same coupon a second time: refused, nothing more granted
        GameHost.Type("couponInput", "WELCOME");
        GameHost.Tap("okButton");
        GameHost.Wait(2f);
        Assert.Contains("messageText: \"This coupon is not valid\"", GameHost.Screen());
        Assert.Equal(1, Uses(account, "WE_Butcher"));
        Assert.Contains(account.Inventory, i => i.ItemId == "Badge_Skull");
    }

    [Fact]
    public void APurchaseWithRealMoneyFailsUnpaidAndIsNotRestored()
    {
        string folder = null;
        // The callback runs between the two starts and captures the folder that PlayerPrefs uses,
        // because StartVeteran doesn't return it and the test must restart that same device later.
        PlayFabAccount account = StartVeteran(a => folder = PlayerPrefs.Folder);
        OpenShop();
        GameHost.Tap("tabButtons4");
        GameHost.Wait(0.5f);
        Assert.Contains("priceText: \"$0.99\"", GameHost.Screen());
        GameHost.Tap("buttonNormal");
        GameHost.Wait(2f);
        Assert.Contains("messageText: \"The purchase was cancelled\"", GameHost.Screen());
        Assert.Equal(500, account.Currencies["C1"]);
        // A cancelled purchase leaves an empty pending list, so nothing is retried at the next
        // start.
        Assert.Equal("[]", account.UserData["PendingInAppPurchase"]);   // cancelled: no purchase left to restore

        // a purchase interrupted while the store was asked (the game closed) is restored at the next start: the store has no
        // paid purchase for it (billing never paid), so nothing is granted and it is kept for a later try
        account.UserData["PendingInAppPurchase"] = "[{\"productId\":\"coins_small\",\"specificId\":\"coins_small\",\"purchaseState\":0," +
            "\"platform\":\"Android\",\"transactionIdentifier\":\"\",\"transactionDate\":" + PlayFabServer.NowMillis() + "}]";
        // Restarting on the captured folder runs the login-time restore of the pending purchase
        // written above.
        GameHost.Start(folder);
        GameHost.Wait(20f);
        Assert.Equal(500, account.Currencies["C1"]);
        Assert.DoesNotContain("Your purchase was restored", GameHost.Screen());
        // With no paid purchase in the store, the entry stays pending instead of being dropped.
        Assert.Contains("coins_small", account.UserData["PendingInAppPurchase"]);
    }

    [Fact]
    public void SpareDuplicatesAreSoldForGemsAtLogin()
    {
        // three more Ogryns and one more Reaver than the two copies a deck may hold
        PlayFabAccount account = StartVeteran(a =>
        {
            foreach (string card in new[] { "IA_Ogryn", "IA_Ogryn", "IA_Ogryn", "SOH_Reaver" }) PlayFabServer.Grant(a, card);
        });
        // The extra wait lets the login-time sale finish after the 20 seconds that StartVeteran
        // already waits.
        GameHost.Wait(5f);
        // The start leaves one Ogryn, and three more make five; the two Reavers make three.
        // Selling down to two copies each removes 3 + 1 = 4 cards.
        Assert.Equal(2, Uses(account, "IA_Ogryn"));
        Assert.Equal(2, Uses(account, "SOH_Reaver"));
        Assert.Equal(120, account.Currencies["C2"]);            // 4 common cards at 5 gems each (title data cardSellValue)
        Assert.Contains("gemsText: \"120\"", GameHost.Screen());
    }
}
