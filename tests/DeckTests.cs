using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

// Collection and decks, run the way a player runs them: from the start, through the game's menus.
public class DeckTests
{
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "deck-test-" + Guid.NewGuid().ToString("N"));

    static PlayFabAccount Me => PlayFabServer.Accounts.Single();

    static JArray StoredDecks => JArray.Parse(Me.ReadOnlyData["PlayerDecks"]);

    static int CardCount(JToken deck) => ((JObject)deck["Cards"]).Properties().Sum(p => (int)p.Value);

    static readonly string[] WorldEaters = { "Berzerker", "Devourer", "Rampager", "Butcher", "Destroyer", "Centurion", "Apothecary", "Cataphractii" };
    static readonly string[] ImperialArmy = { "Trooper", "Ogryn", "Sniper", "Sentinel", "Medic", "Commissar", "Leman" };

    // A player past the tutorial and the campaign, named, who also owns Khârn and two of each World Eaters card named, back in the menu.
    static void StartVeteran(params string[] worldEatersCards)
    {
        PlayFabServer.Reset();
        string folder = NewFolder();
        GameHost.Start(folder);
        GameHost.Wait(20f);
        Me.Statistics["Rating"] = 100;
        Me.DisplayName = "Tester";
        Me.UserData["TipsData"] = "{\"campaignCompleted\":true,\"campaignStageIndex\":9,\"firstDeckObtained\":true}";
        PlayFabServer.Grant(Me, "WE_Warlord");
        foreach (string card in worldEatersCards)
        {
            PlayFabServer.Grant(Me, "WE_" + card);
            PlayFabServer.Grant(Me, "WE_" + card);
        }
        GameHost.Start(folder);
        GameHost.Wait(20f);
    }

    // Where the n-th active object of that name is on the screen (several list items share a name).
    static string At(string name, int n) => At(UnityEngine.Object.FindObjectsOfType<Transform>().Where(o => o.name == name).ElementAt(n));

    static string At(Component c) => AtWorld(c.transform.position.x, c.transform.position.y);

    static int Count(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(o => o.name == name);

    // A drag up from the album's second row builds the rows below it; each card then stands in the album once.
    static void ScrollTheAlbumUp(int secondRowIndex)
    {
        Transform second = UnityEngine.Object.FindObjectsOfType<Transform>().Where(o => o.name == "albumCardPrefab(Clone)").ElementAt(secondRowIndex);
        GameHost.Drag(At(second), AtWorld(second.position.x, second.position.y + 8f));
        GameHost.Wait(1f);
        string[] ids = UnityEngine.Object.FindObjectsOfType<AlbumCard>().Where(a => a.cardUI != null && a.rawCardData != null).Select(a => a.rawCardData.uniqueId).ToArray();
        Assert.Equal(ids.Distinct(), ids);
    }

    static string AtWorld(float x, float y)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
        return p.x.ToString(CultureInfo.InvariantCulture) + "," + p.y.ToString(CultureInfo.InvariantCulture);
    }

    static string DeckList => AtWorld(-2f, 0f);   // a point over the deck's card list, left of the album
    static string Album => AtWorld(1f, 0f);       // a point over the album

    // In the deck editor: find a card in the album by its name, then drag it onto the deck's list.
    static void AddToDeck(string cardName)
    {
        GameHost.Type("filterTextInput", cardName);
        GameHost.Tap("filterButton");
        GameHost.Drag(At("albumCardPrefab(Clone)", 0), DeckList);
        GameHost.Wait(0.5f);
    }

    static string Screen => GameHost.Screen();

    // A new player's first login grants the starter deck and makes it current; at a later login a deck with cards of
    // another army loses them and is filled again from the collection.
    [Fact]
    public void StarterDeckAtFirstLoginThenRefillAtNextLogin()
    {
        PlayFabServer.Reset();
        string folder = NewFolder();
        GameHost.Start(folder);
        GameHost.Wait(20f);

        JObject deck = (JObject)StoredDecks.Single();
        Assert.Equal("SOH_Warlord", (string)deck["Hero"]);
        Assert.Equal(30, CardCount(deck));
        Assert.Equal((string)deck["Id"], Me.UserData["CurrentDeck"]);
        Assert.Equal(2, Me.Inventory.Single(i => i.ItemId == "SOH_Legionary").RemainingUses);

        // The stored deck lost its two Legionaries for two World Eaters cards, which a Sons of Horus warlord can't lead.
        JObject cards = (JObject)deck["Cards"];
        cards.Remove("SOH_Legionary");
        cards["WE_Berzerker"] = 2;
        Me.ReadOnlyData["PlayerDecks"] = new JArray(deck).ToString();

        GameHost.Start(folder);
        GameHost.Wait(20f);

        JToken refilled = StoredDecks.Single();
        Assert.Null(refilled["Cards"]["WE_Berzerker"]);
        Assert.Equal(2, (int)refilled["Cards"]["SOH_Legionary"]);
        Assert.Equal(30, CardCount(refilled));
    }

    // The cards button opens the decks menu; its collection tab browses the cards by army, owned or all, mana and
    // name, and a card opens in the big view.
    [Fact]
    public void BrowseTheCollectionWithItsFilters()
    {
        StartVeteran("Berzerker", "Devourer");
        GameHost.Tap("collectionButton");
        GameHost.Wait(2f);
        Assert.Contains("deckCardCountText: \"30/30\"", Screen);
        GameHost.Tap("CollectionButton");
        GameHost.Wait(1f);
        string screen = Screen;
        Assert.Contains("collectionManagerPrefab(Clone)", screen);
        Assert.Contains("nameText: \"Legionary\"", screen);
        Assert.DoesNotContain("nameText: \"Berzerker\"", screen);
        ScrollTheAlbumUp(5);

        GameHost.Tap("armyButtons1");            // the World Eaters tab: the cards the player owns of that army
        GameHost.Wait(1f);
        screen = Screen;
        Assert.Contains("menuTitle: \"" + I2.Loc.LocalizationManager.GetTranslation("MainMenu/Collection/ArmyName/WorldEaters") + "\"", screen);
        Assert.Contains("nameText: \"Berzerker\"", screen);
        Assert.DoesNotContain("nameText: \"Legionary\"", screen);
        Assert.Equal(3, Count("albumCardPrefab(Clone)"));

        GameHost.Tap("manaPickerItems0");        // cost 1 and less
        GameHost.Wait(1f);
        Assert.Equal(1, Count("albumCardPrefab(Clone)"));
        Assert.Contains("nameText: \"Berzerker\"", Screen);
        GameHost.Tap("manaPickerAll");
        GameHost.Wait(1f);
        Assert.Equal(3, Count("albumCardPrefab(Clone)"));

        GameHost.Type("filterTextInput", "reaver");
        GameHost.Tap("filterButton");
        GameHost.Wait(1f);
        Assert.Equal(0, Count("albumCardPrefab(Clone)"));   // no World Eaters card is called so
        GameHost.Type("filterTextInput", "");
        GameHost.Tap("filterButton");

        GameHost.Tap("ownedButton");             // all the army's cards, owned or not
        GameHost.Wait(1f);
        Assert.True(Count("albumCardPrefab(Clone)") > 3);

        // The big view of a card the player doesn't own.
        AlbumCard destroyer = UnityEngine.Object.FindObjectsOfType<AlbumCard>().Single(a => a.cardUI != null && a.rawCardData.uniqueId == "WE_Destroyer");
        GameHost.Tap(At(destroyer));
        GameHost.Wait(1f);
        screen = Screen;
        string bigView = screen.Substring(screen.IndexOf("bigCardDisplay"));
        Assert.Contains("ownedText: \"" + I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/OwnedLabel") + " 0\"", bigView);
        Assert.Contains("nameText: \"Destroyer\"", bigView);
    }

    // A new deck: from the deck list's empty slot, pick Khârn, drag thirty cards from the album into the deck (and one
    // back out), save it; it is stored and made current. Then the starter deck is chosen again as the current deck.
    [Fact]
    public void NewDeckWithAWarlordIsSavedAndMadeCurrent()
    {
        StartVeteran(WorldEaters);
        string starterId = (string)StoredDecks.Single()["Id"];
        GameHost.Tap("collectionButton");
        GameHost.Wait(2f);
        GameHost.Tap("AllDecksButton");
        GameHost.Wait(1f);
        Assert.Equal(2, Count("deckNameText"));           // the starter deck and the empty slot
        GameHost.Tap(At("deckHeaderPrefab(Clone)", 1));
        GameHost.Wait(1f);
        GameHost.Tap("rightButton");                       // from Horus Aximand to Khârn
        GameHost.Wait(1f);
        GameHost.Tap("deckListManager");                   // select this warlord
        GameHost.Wait(1f);
        Assert.Contains("cardNameText: \"" + I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/Warlord") + ": Khârn\"", Screen);
        GameHost.Tap("AllDecksButton");                    // an empty deck can't be saved: the popup asks to complete it
        GameHost.Wait(1f);
        Assert.Contains("popupText: \"" + I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/UnfinishedDeck") + "\"", Screen);
        GameHost.Tap("navigationButtons0");                // continue editing
        GameHost.Wait(1f);
        Assert.Single(StoredDecks);

        foreach (string card in WorldEaters.Concat(ImperialArmy))
        {
            AddToDeck(card);
            AddToDeck(card);
        }
        Assert.Contains("deckCardCountText: \"30/30\"", Screen);
        AddToDeck("Berzerker");                            // a third copy is refused
        Assert.Contains("deckCardCountText: \"30/30\"", Screen);
        GameHost.Drag(At("cardListItemPrefab(Clone)", 1), Album);   // one Berzerker back out
        GameHost.Wait(1f);
        Assert.Contains("deckCardCountText: \"29/30\"", Screen);
        AddToDeck("Berzerker");

        GameHost.Tap("AllDecksButton");                    // leaving the editor saves the deck
        GameHost.Wait(2f);
        JToken deck = StoredDecks.Single(d => (string)d["Id"] != starterId);
        Assert.Equal("WE_Warlord", (string)deck["Hero"]);
        Assert.Equal("Khârn", (string)deck["Name"]);
        Assert.Equal(30, CardCount(deck));
        Assert.Equal(2, (int)deck["Cards"]["WE_Berzerker"]);
        Assert.Equal((string)deck["Id"], Me.UserData["CurrentDeck"]);

        GameHost.Tap(At("deckHeaderPrefab(Clone)", 0));   // choose the starter deck again
        GameHost.Wait(1f);
        GameHost.Tap("CollectionButton");
        GameHost.Wait(2f);
        Assert.Equal(starterId, Me.UserData["CurrentDeck"]);
    }

    // Duplicate the current deck and save the copy; delete it after confirming. The last deck can't be deleted.
    [Fact]
    public void DuplicateADeckThenDeleteIt()
    {
        StartVeteran("Berzerker");                         // with only the starter cards, all in the deck, the deck list stays shut
        string starterId = (string)StoredDecks.Single()["Id"];
        GameHost.Tap("collectionButton");
        GameHost.Wait(2f);
        GameHost.Tap("AllDecksButton");
        GameHost.Wait(1f);
        GameHost.Tap("EraseButton");                       // the only deck can't be deleted: no question is asked
        GameHost.Wait(1f);
        Assert.Null(GameHost.Find("confirmationPopup"));
        Assert.Single(StoredDecks);

        GameHost.Tap("DuplicateButton");
        GameHost.Wait(1f);
        string copyName = "Starter deck" + I2.Loc.LocalizationManager.GetTranslation("MenuDeck/DeckName/Copy");
        Assert.Contains("deckNameText: \"" + copyName + "\"", Screen);
        GameHost.Tap("AllDecksButton");                    // leaving the editor saves the copy
        GameHost.Wait(2f);
        Assert.Equal(2, StoredDecks.Count);
        JToken copy = StoredDecks.Single(d => (string)d["Id"] != starterId);
        Assert.Equal(copyName, (string)copy["Name"]);
        Assert.Equal(StoredDecks.Single(d => (string)d["Id"] == starterId)["Cards"].ToString(), copy["Cards"].ToString());
        Assert.Equal((string)copy["Id"], Me.UserData["CurrentDeck"]);

        GameHost.Tap("EraseButton");                       // deletes the current deck, the copy, once confirmed
        GameHost.Wait(1f);
        GameHost.Tap("confirmationPopup");
        GameHost.Wait(2f);
        Assert.Equal(starterId, (string)StoredDecks.Single()["Id"]);
        Assert.Equal(2, Count("deckNameText"));            // the starter deck and the empty slot again
    }

    // View the current deck, every card listed with its count and the deck's name as the title, then back to the editor.
    [Fact]
    public void ViewTheCurrentDeck()
    {
        StartVeteran();
        GameHost.Tap("collectionButton");
        GameHost.Wait(2f);
        GameHost.Tap("deckHeader");
        GameHost.Wait(1f);
        string screen = Screen;
        Assert.Contains("menuTitle: \"Starter deck\"", screen);
        Assert.Contains("deckCardsCount: \"30/30\"", screen);
        Assert.Contains("heroNameText: \"" + I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/Warlord") + ": Horus Aximand\"", screen);
        Assert.Equal(16, Count("deckCardlistItem(Clone)"));    // the warlord and fifteen different cards
        GameHost.Tap("backButton");
        GameHost.Wait(1f);
        Assert.Null(GameHost.Find("viewDeckManagerPrefab(Clone)"));
        Assert.Contains("deckCardCountText: \"30/30\"", Screen);
    }

    // The deck editor's card album shows the cards the deck's warlord can take, with the copies already in the deck;
    // its button shows and hides each card's mini description.
    [Fact]
    public void CardAlbumShowsCopiesInDeckAndMiniDescriptions()
    {
        StartVeteran("Berzerker");
        GameHost.Tap("collectionButton");
        GameHost.Wait(2f);
        string album = Screen;
        album = album.Substring(album.IndexOf("cardAlbum"));
        Assert.Contains("nameText: \"Legionary\"", album);        // Sons of Horus
        Assert.Contains("nameText: \"Trooper\"", album);          // and Imperial Army, which any warlord can take
        Assert.DoesNotContain("nameText: \"Berzerker\"", album);  // but not World Eaters
        Assert.Contains("inDeckText: \"2/2\"", album);
        Assert.Equal(0, Count("miniDescHolderPrefab(Clone)"));

        GameHost.Tap("descriptionButtonSprite");
        GameHost.Wait(1f);
        Assert.Equal(Count("albumCardPrefab(Clone)"), Count("miniDescHolderPrefab(Clone)"));
        GameHost.Tap("descriptionButtonSprite");
        GameHost.Wait(1f);
        Assert.Equal(0, Count("miniDescHolderPrefab(Clone)"));

        // The album scrolls: a drag up from its second row (the lowest on screen) builds its last row (Ogryn ... Leman Russ)
        // and brings it on screen.
        Assert.DoesNotContain("nameText: \"Leman Russ\"", album);
        ScrollTheAlbumUp(4);
        Transform lemanRuss = UnityEngine.Object.FindObjectsOfType<Transform>().First(o => o.name == "albumCardPrefab(Clone)"
            && o.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == "Leman Russ"));
        Assert.InRange(Camera.main.WorldToScreenPoint(lemanRuss.position).y, 0f, UnityEngine.Screen.height);
    }
}
