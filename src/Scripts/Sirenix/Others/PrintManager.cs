/*
 * Renders a card collection into on-screen card slots and exports it from the running scene as PNG
 * captures of pages or single cards, and as per-language JSON card text. Start builds the
 * owned-card list from fullCollection, sorts it through UpdateCardsToBrowse, applies the chosen
 * mode and language, creates an output folder on the desktop and starts TakeScreenshots. That
 * coroutine and MoveToNextPage advance a shared cursor and call UpdateCardsDisplayed to refill the
 * slots before each capture. The cursor is currentCardIndex in individual mode and
 * currentGroupDisplayed in group mode. Update starts further exports on key presses, and
 * workingFlag blocks new starts while it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab.Json;
using UnityEngine;
using System.IO;
using System.Linq;
using I2.Loc;

public class PrintManager : MonoBehaviour
{
    /// <summary>
    /// Start uses the numeric value as an index into LocalizationManager.GetAllLanguages(), so this
    /// order must line up with that list: English selects element 0 and Italian element 6.
    /// </summary>
    public enum LanguagesIndex
    {
        English,
        Spanish,
        French,
        German,
        Portuguese,
        Russian,
        Italian
    }

    /// <summary>
    /// These are the group-mode slots, and their count is the page size: with 9 slots and 20 cards
    /// there are 3 pages, and the last page shows 2 cards.
    /// </summary>
    public BasicCardUI[] cardSlots;
    /// <summary>
    /// This single slot is used in individual mode and is filled from
    /// cardsToBrowse[currentCardIndex].
    /// </summary>
    public BasicCardUI cardSlotIndividual;
    public Color individualColor;
    public Color groupColor;
    public GameObject groupObj;
    public GameObject individualObj;
    public CardSprites cardSprites;
    /// <summary>
    /// True captures one card per file into per-army folders, and false captures whole pages of
    /// cardSlots. This flag also picks which of groupObj and individualObj is active and which
    /// background color the camera uses.
    /// </summary>
    public bool individualScreenshots;
    public LanguagesIndex language;
    /// <summary>
    /// This is the group-mode page count, the card count divided by the slot count and rounded up.
    /// MoveToNextPage stops when currentGroupDisplayed reaches the last page index.
    /// </summary>
    private int pagesPerFilteredArmy;
    private List<OwnedCard> cardsToBrowse;
    private int currentGroupDisplayed;
    private FullOwnedCardCollection ownedCardsCollection;
    private List<RawCardScript> fullCollection;
    private string screenshotsPath;
    /// <summary>
    /// Update sets this when it starts a coroutine, and while it is set the S, T and D keys do
    /// nothing. It is cleared when TakeScreenshots or GenerateTextAssets reaches its final line.
    /// </summary>
    private bool workingFlag;

    /// <summary>
    /// This is the pixel size of the individual-mode capture region, set in Start from the screen
    /// size.
    /// </summary>
    private Vector2 cardSize;
    private int currentCardIndex;

    // Start is called before the first frame update
    void Start()
    {
        // This gives a two-digit year, month and day string, so each day's run writes to its own
        // folder.
        string dayDateString = System.DateTime.Now.ToString("yy-MM-dd");

        // fullCollection starts as an empty list here. ParseFullCardCollection wraps each of its
        // entries, so the owned collection holds as many cards as fullCollection does at this
        // point.
        fullCollection = EmptyCardList();
        ownedCardsCollection = new FullOwnedCardCollection(ParseFullCardCollection());
        // This resets to page 0, sorts the cards and fills the slots before the mode-specific
        // objects are switched on below.
        DisplayCollection();
        Camera.main.backgroundColor = individualScreenshots?individualColor:groupColor;
        LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[(int)language];
        groupObj.SetActive(!individualScreenshots);
        individualObj.SetActive(individualScreenshots);
        // For a 1920x1080 screen this gives roughly 1297x800 pixels, read from the top-left corner
        // in TakeScreenshots.
        cardSize = new Vector2(Screen.width / 1.48f, Screen.height / 1.35f);


        string myDocsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
        // The output folder sits on the desktop and is named from the day string. CreateDirectory
        // does nothing if the folder already exists.
        screenshotsPath = myDocsPath + "/" + dayDateString + " Horus Cards";

        Directory.CreateDirectory(screenshotsPath);
        // The first export runs at once, without a key press.
        StartCoroutine(TakeScreenshots());
    }

    private List<RawCardScript> EmptyCardList()
    {
        return new List<RawCardScript>();
    }

    /// <summary>
    /// Captures the current display and then advances, until MoveToNextPage reports no further
    /// page. Resetting both cursors lets a later S press restart from the first card or page. Each
    /// pass waits 0.2 s for the slots to refresh and then for end of frame, because reading the
    /// screen only sees a finished frame after rendering.
    /// </summary>
    IEnumerator TakeScreenshots()
    {
        Debug.Log("Start TakeScreenshots");
        var pageNum = 1;
        var thereIsNextPage = true;
        currentCardIndex = 0;
        currentGroupDisplayed = 0;
        UpdateCardsDisplayed();
        while (thereIsNextPage)
        {
            yield return new WaitForSeconds(0.2f);
            yield return new WaitForEndOfFrame();

            if (individualScreenshots)
            {
                string cardName = cardsToBrowse[currentCardIndex].cardScript.name;
                var cardTexture = new Texture2D((int)cardSize.x, (int)cardSize.y, TextureFormat.RGB24, false);
                // ReadPixels uses a bottom-left origin, so starting at Screen.height minus the
                // card height grabs the top-left card-sized area into the texture at (0,0).
                cardTexture.ReadPixels(new Rect(0, Screen.height - (int)cardSize.y, (int)cardSize.x, (int)cardSize.y), 0, 0);
                cardTexture.LoadRawTextureData(cardTexture.GetRawTextureData());
                cardTexture.Apply();
                byte[] bytes;
                bytes = cardTexture.EncodeToPNG();

                // The texture is destroyed once encoded, because a new one is created for every
                // card.
                UnityEngine.Object.Destroy(cardTexture);

                // Each card goes into a subfolder named after its army, as in
                // <folder>/Neutral/<object name>.png, and the subfolder is created on first use.
                if(!Directory.Exists(screenshotsPath + "/" + cardsToBrowse[currentCardIndex].cardScript.cardArmy.ToString()))
                {
                    Directory.CreateDirectory(screenshotsPath + "/" + cardsToBrowse[currentCardIndex].cardScript.cardArmy.ToString());
                }
                File.WriteAllBytes(screenshotsPath + "/" + cardsToBrowse[currentCardIndex].cardScript.cardArmy.ToString() + "/" + (cardName) + ".png", bytes);

                yield return new WaitForEndOfFrame();
                
                // The cursor must advance before MoveToNextPage, which compares it with the card
                // count to decide whether to stop.
                currentCardIndex++;
                thereIsNextPage = MoveToNextPage();   
            }
            else
            {
                // Group mode saves the whole screen. CaptureScreenshot takes the image at end of
                // frame, so the 0.3 s wait keeps the next page from being drawn before the
                // capture.
                ScreenCapture.CaptureScreenshot(screenshotsPath + "/page" + pageNum + ".png");
                yield return new WaitForSeconds(0.3f);

                pageNum++;
                thereIsNextPage = MoveToNextPage();    
                // This caps group mode at 100 captures: after page 100 is saved, pageNum becomes
                // 101 and the coroutine ends.
                if (pageNum > 100)
                {
                    yield break;
                }
            }
        }
        workingFlag = false;
    }

    /// <summary>
    /// Returns false when nothing is left to show, and otherwise refills the slots and returns
    /// true. In individual mode the caller has already incremented currentCardIndex, so with 5
    /// cards it returns false after the fifth capture, at index 5. In group mode this method
    /// advances the page itself, so with 3 pages it returns false once page index 2 has been shown.
    /// </summary>
    public bool MoveToNextPage()
    {
        if (individualScreenshots)
        {
            if (currentCardIndex >= cardsToBrowse.Count)
            {
                
                return false;
            }
        }
        else
        {
            if (currentGroupDisplayed == pagesPerFilteredArmy - 1)
            {
                return false;
            }     
            currentGroupDisplayed++;
        }
        
        UpdateCardsDisplayed();
        return true;
    }

    /// <summary>
    /// Resets to the first page, then rebuilds the sorted list, the page count and the slot
    /// contents.
    /// </summary>
    public void DisplayCollection()
    {
        currentGroupDisplayed = 0;
        UpdateCardsToBrowse();
    }

    /// <summary>
    /// Builds a list with Neutral first. A non-Neutral filter gives only Neutral plus that army. A
    /// Neutral filter adds every other distinct army found in fullCollection, in the order each
    /// first appears.
    /// </summary>
    private List<CardArmy> GetArmyList(CardArmy armyFilter)
    {
        var armies = new List<CardArmy>();
        armies.Add(CardArmy.Neutral);
        if (armyFilter != CardArmy.Neutral)
        {
            armies.Add(armyFilter);
            return armies;
        }
        var moreArmies = fullCollection.Select(x => x.cardArmy).Distinct().ToList();
        for (int i = 0; i < moreArmies.Count; i++)
        {
            if (moreArmies[i] != CardArmy.Neutral)
                armies.Add(moreArmies[i]);
        }
        Debug.Log("Returning army list with " + armies.Count + " elements: " + armies[0] + ", " + armies[1]);
        return armies;
    }

    public void UpdateCardsToBrowse()
    {
        cardsToBrowse = GetAllCardsToBrowse(ownedCardsCollection.ownedCards);
        // The float cast keeps the division from truncating before rounding up, and 0 cards gives
        // 0 pages.
        pagesPerFilteredArmy = Mathf.CeilToInt((float)cardsToBrowse.Count / cardSlots.Length);
        UpdateCardsDisplayed();
    }

    private void UpdateCardsDisplayed()
    {
        if (individualScreenshots)
        {
            cardSlotIndividual.SetRawCardData(cardsToBrowse[currentCardIndex].cardScript, cardSprites);
            cardSlotIndividual.SetSortingOrder(10);
            cardSlotIndividual.ShowDescriptionInmediate(false);
        }
        else
        {
            for (int i = 0; i < cardSlots.Length; i++)
            {
                // Slot i on page p shows card p*slots+i, so with 9 slots page 2 shows cards 18 to
                // 26. Slots past the last card are hidden.
                var cardToShow = i + currentGroupDisplayed * cardSlots.Length;
                if (cardToShow < cardsToBrowse.Count)
                {
                    cardSlots[i].gameObject.SetActive(true);
                    cardSlots[i].SetRawCardData(cardsToBrowse[cardToShow].cardScript, cardSprites);
                    cardSlots[i].SetSortingOrder(10);
                }
                else
                {
                    cardSlots[i].gameObject.SetActive(false);
                }
            }    
        }
    }

    /// <summary>
    /// Sorts by army, then mana cost, then card name, and returns a new list without reordering the
    /// input.
    /// </summary>
    private List<OwnedCard> GetAllCardsToBrowse(List<OwnedCard> allCardsToBrowse)
    {
        List<OwnedCard> cardsToReturn = allCardsToBrowse.OrderBy(cardOwned => cardOwned.cardScript.cardArmy)
           .ThenBy(cardOwned => cardOwned.cardScript.manaCost)
           .ThenBy(cardOwned => cardOwned.cardScript.cardName).ToList();

        return cardsToReturn;
    }

    /// <summary>
    /// Wraps each entry of fullCollection in an OwnedCard, passing 1 as the second argument for
    /// every card.
    /// </summary>
    private List<OwnedCard> ParseFullCardCollection()
    {
        var fullCardCollection = new List<OwnedCard>();
        for (int i = 0; i < fullCollection.Count; i++)
        {
            fullCardCollection.Add(new OwnedCard(fullCollection[i], 1));
        }

        return fullCardCollection;
    }

    /// <summary>
    /// For each language that LocalizationManager lists, this switches the current language, builds
    /// CardData for every card without placeholder art and writes it as card_text_&lt;language
    /// code&gt;.json in the output folder. The language must be switched first so that
    /// GenerateCardData returns localized names and descriptions in that language. Ids are indexes
    /// into fullCollection, so skipped cards leave gaps in the ids.
    /// </summary>
    IEnumerator GenerateTextAssets()
    {
        Debug.Log("Start GenerateTextAssets");
        List<string> languages = LocalizationManager.GetAllLanguages();
        for (int i = 0; i < languages.Count; i++)
        {
            LocalizationManager.CurrentLanguage = languages[i];

            List<CardData> cardDataList = new List<CardData>();
            for (int j = 0; j < fullCollection.Count; j++)
            {
                if (fullCollection[j].placeholderArt == true)
                {
                    continue;
                }
                cardDataList.Add(GenerateCardData(fullCollection[j], j));
            }

            Debug.Log("Finished cardDataList with elements " + cardDataList.Count);
            var jsonObject = JsonWrapper.SerializeObject(cardDataList);
            var filePath = screenshotsPath + "/card_text_" + LocalizationManager.CurrentLanguageCode + ".json";
            SaveObjectToFile(cardDataList, filePath);
            yield return new WaitForSeconds(0.3f);
        }

        workingFlag = false;
    }

    /// <summary>
    /// Serializes the object with JsonWrapper and writes it to path. Because the StreamWriter
    /// constructor gets no append flag, any existing file is replaced.
    /// </summary>
    private void SaveObjectToFile(object jsonObject, string path)
    {
        Debug.Log("SaveObjectToFile " + path);
        Debug.Log("Text to save: " + JsonWrapper.SerializeObject(jsonObject));
        using (StreamWriter streamWriter = new StreamWriter(path))
        {
            streamWriter.Write(JsonWrapper.SerializeObject(jsonObject));
            streamWriter.Close();
        }
    }

    /// <summary>
    /// Tactic cards are exported with type spell, and other types use their lowercase enum name.
    /// Description line breaks become &lt;br&gt;. Sprite names replace spaces with hyphens and drop
    /// apostrophes, so a card named "Foo's Bar" gives Foos-Bar.jpg and Foos-Bar_cemetery.jpg.
    /// </summary>
    private CardData GenerateCardData(RawCardScript card, int cardId)
    {
        CardData cardData = new CardData();
        cardData.id = cardId;
        if (card.cardType == CardTypeOptions.Tactic)
        {
            cardData.type = "spell";
        }
        else
        {
            cardData.type = card.cardType.ToString().ToLower();
        }
        cardData.cardName = card.GetLocalizedCardName();
        cardData.desc = card.GetLocalizedCombinedCardDesc().Replace("\n", "<br>");
        cardData.cost = card.manaCost;
        cardData.attack = card.attack;
        cardData.health = card.maxHealth;
        cardData.race = GameStaticData.CardRaceToString(card);
        cardData.rarity = card.cardRarity;
        cardData.sprite = card.cardName.Replace(" ", "-").Replace("'", string.Empty) + ".jpg";
        cardData.spriteSmall = card.cardName.Replace(" ", "-").Replace("'", string.Empty) + "_cemetery.jpg";
        cardData.army = card.cardArmy.ToString().ToLower();

        return cardData;
    }

    IEnumerator SaveArenaDecks()
    {
        yield break;
    }

    /// <summary>
    /// Builds semicolon-separated text with an id line, a Warlord line, a header, and then one row
    /// per distinct card sorted by mana and name. Each row's copy count is found by matching names
    /// in the deck's full library. The first listed language is selected beforehand, so the Text
    /// column is written in it.
    /// </summary>
    private string GetDeckCSV(PrebuiltDeck deck)
    {
        Debug.Log("GetDeckCSV for " + deck.deckId);
        LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[0];

        var text = deck.deckId + "\n";
        text += "Warlord;" + deck.deckHero.cardName + "\n";
        text += "#;Card;Type;Mana;Attack;Health;Rarity;Text\n";

        var uniqueCardList = deck.GetCardLibrary(fullCollection).OrderBy(card => card.manaCost).ThenBy(card => card.cardName).Distinct().ToList();
        for (var i = 0; i < uniqueCardList.Count; i++)
        { 
            var copies = deck.GetCardLibrary(fullCollection).Where(card => card.cardName == uniqueCardList[i].cardName).Count();
            text += copies + ";" + uniqueCardList[i].cardName + ";" + uniqueCardList[i].keyword + ";" + uniqueCardList[i].manaCost + ";" + uniqueCardList[i].attack + ";" + uniqueCardList[i].maxHealth + ";" + uniqueCardList[i].cardRarity + ";" +
                    RemoveLineBreaks(uniqueCardList[i].GetLocalizedCombinedCardDesc()) + ";" + "\n";
        }
        return text;
    }

    private string RemoveLineBreaks(string inputString)
    {
        return inputString.Replace("\n", string.Empty);
    }

    /// <summary>
    /// Passing newFile as true overwrites the file, while the default appends, because the
    /// StreamWriter's append flag is its inverse.
    /// </summary>
    private void SaveStringToFile(string textBlob, string path, bool newFile = false)
    {
        Debug.Log("SaveStringToFile " + path);

        using (StreamWriter file = new StreamWriter(path, !newFile))
        {
            file.WriteLine(textBlob);
            file.Close();
        }
    }

    /// <summary>
    /// Each key starts its coroutine only when no export is running and sets workingFlag at once.
    /// If two keys are pressed in the same frame, only the first one checked starts.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.S) && !workingFlag)
        {
            StartCoroutine(TakeScreenshots());
            workingFlag = true;
        }

        if (Input.GetKeyDown(KeyCode.T) && !workingFlag)
        {
            StartCoroutine(GenerateTextAssets());
            workingFlag = true;
        }

        if (Input.GetKeyDown(KeyCode.D) && !workingFlag)
        {
            Debug.Log("Pressed d");
            StartCoroutine(SaveArenaDecks());
            workingFlag = true;
        }
    }
}
