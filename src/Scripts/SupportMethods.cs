/*
 * Static helpers for the game's display and match code: localization lookups that build I2 term
 * keys and turn inline markers into TextMeshPro sprite tags, alpha and sort-order changes for
 * sprites and TextMeshPro text, fixed layout tables that place and tilt cards in a hand or
 * mulligan row, and shuffles that draw from a match's random source or from UnityEngine.Random.
 * The class holds no fields, so no call depends on an earlier one. Apart from the localization
 * manager and the random sources, the methods read only their arguments. GetClosestInHandSlot
 * builds on GetCardInHandPos, both card-list shuffles build on GetRandomOrder, and
 * DisplayCloudScriptLogs fills the two small data classes at the end by a JSON round trip.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using I2.Loc;

/// <summary>
/// Every member is static, and several are extension methods on TextMeshPro and SpriteRenderer, so
/// callers can write text.SetTerm(key) or sprite.SetSpriteAlpha(a).
/// </summary>
public static class SupportMethods
{
    //This method sets TextMeshPro sort order into all of its children TMP_SubMesh.
    public static void SetTextSortingOrder(int sortOrder, ref TMPro.TextMeshPro textObj)
    {
        // The main text mesh takes the order first. Extra glyph meshes, such as fallback fonts or
        // inline sprites, render through child TMP_SubMesh objects with their own MeshRenderer,
        // and each one must get the same order or it would draw above or below the text.
        textObj.sortingOrder = sortOrder;

        var subMeshArray = textObj.GetComponentsInChildren<TMPro.TMP_SubMesh>();
        if (subMeshArray != null)
        {
            for (int i = 0; i < subMeshArray.Length; i++)
            {
                // The order is written to each submesh's MeshRenderer rather than to the
                // TMP_SubMesh component.
                subMeshArray[i].GetComponent<MeshRenderer>().sortingOrder = sortOrder;
            }
        }
    }

    public static string ModifyLocalization(string baseString)
    {
        // Null and empty input both give an empty string, so callers can assign the result to a
        // text field without a null check.
        if (string.IsNullOrEmpty(baseString))
        {
            return string.Empty;
        }

        // A cheap check for "[[" skips the walk over every DefinedTrait value when the text has no
        // trait markers.
        if (baseString.Contains("[["))
        {
            // Each enum value becomes its name when concatenated, so a marker such as [[Name]]
            // must match the enum member's name exactly, case included.
            foreach (DefinedTrait trait in System.Enum.GetValues(typeof(DefinedTrait)))
            {
                if (baseString.Contains("[[" + trait + "]]"))
                {
                    // A marker becomes a sprite tag named icon_ plus the trait name, then the bold
                    // translation of the term Card_Trait/ plus the trait name. Replace swaps every
                    // copy of that marker at once.
                    baseString = baseString.Replace("[[" + trait + "]]", "<sprite name=icon_" + trait + "><b>" + LocalizationManager.GetTranslation("Card_Trait/" + trait) + "</b>");
                }
            }
        }
        // Mana markers are handled only when both parentheses occur somewhere in the text. Trait
        // replacement runs first, so parentheses inside a trait's translation are also checked
        // here.
        if (baseString.Contains("(") && baseString.Contains(")"))
        {
            // Only costs 0 through 8 are recognised. For example, "(9)" or "(10)" stays as plain
            // text.
            for (int i = 0; i <= 8; i++)
            {
                if (baseString.Contains("(" + i + ")"))
                {
                    // A space is put before the tag. For example, "Costs (3)" becomes "Costs
                    // <sprite name=Mana3>", with two spaces, because the original space is kept.
                    baseString = baseString.Replace("(" + i + ")", " <sprite name=Mana" + i + ">");
                }
            }
        }
        return baseString;
    }

    public static void SetTerm(this TMPro.TextMeshPro textObj, string term)
    {
        // A term counts as empty when it is null or empty, or when its translation is empty. This
        // covers keys that are missing from the localization source as well as blank keys.
        bool isEmptyTerm = string.IsNullOrEmpty(term) || string.IsNullOrEmpty(I2.Loc.LocalizationManager.GetTranslation(term));

        I2.Loc.Localize locComponent = textObj.GetComponent<Localize>();

        if (locComponent != null)
        {
            // The Localize component is turned off for empty terms, so it does not write its own
            // text back over the blank set below.
            locComponent.enabled = !isEmptyTerm;
            // The term is passed on even when empty, so the component no longer holds the previous
            // key.
            locComponent.SetTerm(term);
        }
        else
        {
            // Without a Localize component, the text is set once from the translation and will not
            // follow later language changes.
            textObj.text = LocalizationManager.GetTranslation(term);
        }

        // This runs last, so it overrides whatever either branch wrote and leaves the label blank
        // for empty terms.
        if (isEmptyTerm)
        {
            textObj.text = string.Empty;
        }
    }

    public static string GetLocalizedEventTitle(TimedEventMainData eventData)
    {
        string titleString = string.Empty;
        // An event with EventTextFrom set borrows that other id's localized texts. Otherwise its
        // own UniqueId is used. For example, UniqueId "A" with EventTextFrom "B" looks up
        // "Event_Description/B/Title". The subtitle, description and stage helpers below follow
        // the same rule.
        if (string.IsNullOrEmpty(eventData.EventTextFrom))
        {
            titleString = LocalizationManager.GetTranslation("Event_Description/" + eventData.UniqueId + "/Title");
        }
        else
        {
            titleString = LocalizationManager.GetTranslation("Event_Description/" + eventData.EventTextFrom + "/Title");
        }
        return titleString;
    }

    public static System.DateTime GetUtcOriginDate()
    {
        // This is the Unix epoch, with kind Utc. Callers can add seconds or milliseconds to it, or
        // subtract it from a UTC time, to convert Unix timestamps.
        return new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    }

    public static string GetLocalizedTierText(int tier)
    {
        // The tier number is appended to the key as is. For example, tier 3 reads
        // "MainMenu/Leagues/Tier3".
        return LocalizationManager.GetTranslation("MainMenu/Leagues/Tier" +  tier);
    }

    public static string GetCreatedByText(string cardName)
    {
        string createdString = LocalizationManager.GetTranslation("Battle/HUD/CreatedBy");
        // string.Replace is used rather than string.Format, so other braces in the translation are
        // left alone and only the literal "{0}" changes.
        return createdString.Replace("{0}", cardName);
    }

    
    /// <summary>
    /// timePassed is divided by 1000 before the thresholds are compared, so the input is
    /// milliseconds and timeInMs holds whole seconds. The result is the localized "ago" text with
    /// one unit in it.
    /// </summary>
    public static string DecodeTimePassed(long timePassed)
    {
        string timeScaled = string.Empty;
        // Integer division drops the remainder. For example, 999 ms gives 0 and shows "0s".
        long timeInMs = timePassed / 1000;

        // Only the largest whole unit is kept. For example, 90,000 ms gives 90 s, which shows as
        // "1m", and 7,200,000 ms gives 7200 s, which shows as "2h".
        if (timeInMs < 60)
        {
            timeScaled = timeInMs.ToString() + "s";
        }
        else if (timeInMs < 3600)
        {
            timeScaled = (timeInMs / 60).ToString() + "m";
        }
        else if (timeInMs < 86400)
        {
            timeScaled = (timeInMs / 3600).ToString() + "h";
        }
        else
        {
            // For 86,400 s or more the value is in days. For example, 200,000 s gives "2d".
            timeScaled = (timeInMs / 86400).ToString() + "d";
        }
        // The lookup is done twice: the first call tests for an empty translation and the second
        // supplies the value. A missing translation gives an empty result, not the bare time.
        string finalDecodedString = string.IsNullOrEmpty(LocalizationManager.GetTranslation("MainMenu/Guild/ChatAgo")) ? string.Empty : LocalizationManager.GetTranslation("MainMenu/Guild/ChatAgo");

        // The placeholder in the translation is the literal "{[0]}", not the usual "{0}".
        return finalDecodedString.Replace("{[0]}", timeScaled);
    }

    public static string GetLocalizedEventSubTitle(TimedEventMainData eventData)
    {
        string subtitleString = string.Empty;
        if (string.IsNullOrEmpty(eventData.EventTextFrom))
        {
            subtitleString = LocalizationManager.GetTranslation("Event_Description/" + eventData.UniqueId + "/SubTitle");
        }
        else
        {
            subtitleString = LocalizationManager.GetTranslation("Event_Description/" + eventData.EventTextFrom + "/SubTitle");
        }
        return subtitleString;
    }

    public static string GetLocalizedEventDesc(TimedEventMainData eventData)
    {
        string descString = string.Empty;
        if (string.IsNullOrEmpty(eventData.EventTextFrom))
        {
            descString = LocalizationManager.GetTranslation("Event_Description/" + eventData.UniqueId + "/Desc");
        }
        else
        {
            descString = LocalizationManager.GetTranslation("Event_Description/" + eventData.EventTextFrom + "/Desc");        
        }
        return descString;
    }

    public static string GetLocalizedStageTitle(TimedEventMainData eventData, int stageNum)
    {
        string titleString = string.Empty;
        if (string.IsNullOrEmpty(eventData.EventTextFrom))
        {
            // The stage number is appended to the key. For example, stage 2 of event "A" reads
            // "Event_Description/A/StageName2".
            titleString = LocalizationManager.GetTranslation("Event_Description/" + eventData.UniqueId + "/StageName" + stageNum);
        }
        else
        {
            titleString = LocalizationManager.GetTranslation("Event_Description/" + eventData.EventTextFrom + "/StageName" + stageNum);
        }
        return titleString;
    }

    public static string GetLocalizedStageDesc(TimedEventMainData eventData, int stageNum)
    {
        string descString = string.Empty;
        if (string.IsNullOrEmpty(eventData.EventTextFrom))
        {
            // Stage descriptions use the StageDesc suffix plus the stage number. The event id is
            // chosen in the same way as for the titles.
            descString = LocalizationManager.GetTranslation("Event_Description/" + eventData.UniqueId + "/StageDesc" + stageNum);
        }
        else
        {
            descString = LocalizationManager.GetTranslation("Event_Description/" + eventData.EventTextFrom + "/StageDesc" + stageNum);
        }
        return descString;
    }

    public static bool IsDisplayedEventActive(DisplayedEvent displayedEvent)
    {
        // Any payment makes the event active, whatever attempts remain. Without a payment, it is
        // active only while AttemptsLeft is positive.
        if (displayedEvent.eventPlayerData.AmountPaid > 0)
        {
            return true;
        }
        else
        {
            return displayedEvent.eventPlayerData.AttemptsLeft > 0;
        }
    }
   
    public static bool IsDisplayedEventLocked(int highestWarlordLevel, DisplayedEvent displayedEvent)
    {
        // This is exactly the negation of IsDisplayedEventActive. An event is locked only when
        // nothing was paid and no attempts remain.
        return !IsDisplayedEventActive(displayedEvent);
    }
 

    public static List<RawCardScript> GetCardListFromIds(string[] enemyDeckIDs, List<RawCardScript> cardCollection)
    {
        // The output has one entry per id, in id order. A repeated id adds the same card again.
        List<RawCardScript> cardList = new List<RawCardScript>();
        for (int i = 0; i < enemyDeckIDs.Length; i++)
        {
            // List.Find returns null for a reference type when no card matches the id, so a
            // missing id puts a null entry in the list instead of being skipped. Find runs
            // immediately, so the lambda reads the current value of i.
            cardList.Add(cardCollection.Find(x => x.uniqueId == enemyDeckIDs[i]));
        }

        return cardList;
    }

    public static bool IsUnitType(CardTypeOptions thisCardType)
    {
        // Minions and heroes are units. Every other card type returns false.
        if (thisCardType == CardTypeOptions.Minion || thisCardType == CardTypeOptions.Hero)
        {
            return true;
        }
        return false;
    }

    public static bool IsSpellType(CardTypeOptions cardType)
    {
        // Tactics and Whispers count as spells. Units and any other types do not.
        if (cardType == CardTypeOptions.Tactic || cardType == CardTypeOptions.Whispers)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The size depends only on current attack. Values below 4 are small, 4 to 7 are medium, and 8
    /// or more are big. For example, attack 4 gives medium and attack 8 gives big.
    /// </summary>
    public static UnitSize GetUnitSize(CardScript card)
    {
        if (card.currentAttack < 4)
        {
            return UnitSize.small;
        }
        else if (card.currentAttack < 8)
        {
            return UnitSize.medium;
        }
        else
        {
            return UnitSize.big;
        }
    }

    public static float GetPushBackFactor(UnitSize unitSize)
    {
        // Bigger units get a larger factor: small 0.1, medium 0.2, big 0.4. Any other value falls
        // back to the small factor.
        switch (unitSize)
        {
            case UnitSize.small:
                return 0.1f; 
            case UnitSize.medium: 
                return 0.2f; 
            case UnitSize.big: 
                return 0.4f; 
            default: 
                return 0.1f;
        }
    }

    public static bool ShowRacePlaque(RawCardScript card)
    {
        // A Minion shows the plaque unless its keyword is Summoned. A Summoned minion fails this
        // test and also fails the checks below, so it returns false.
        if (card.cardType == CardTypeOptions.Minion && card.keyword != Keyword.Summoned) 
        {
            return true;
        }
        else if (card.cardType == CardTypeOptions.Hero || card.cardType == CardTypeOptions.Tactic)
        {
            return true;
        }
        else if (card.cardType == CardTypeOptions.Whispers)
        {
            return true;
        }
        else
        {
            // Only types outside Minion, Hero, Tactic and Whispers, plus Summoned minions, reach
            // this branch.
            return false;
        }
    }

    public static void DisplayCloudScriptLogs(PlayFab.ClientModels.ExecuteCloudScriptResult scriptResult)
    {
        // Null results and null log lists are skipped silently, so this can be called straight
        // from a callback without a check.
        if (scriptResult != null && scriptResult.Logs != null)
        {
            for (int i = 0; i < scriptResult.Logs.Count; i++)
            {
                // Every log line is printed with its index, whatever its level.
                CustomDebug.Log(i + ": " + scriptResult.Logs[i].Message);
                if (scriptResult.Logs[i].Level == "Error")
                {
                    // Log Data arrives as a loosely typed object. Serializing it back to JSON and
                    // then deserializing it as CloudscriptErrorData maps its keys onto the typed
                    // apiError fields.
                    CloudscriptErrorData cloudscriptError = PlayFab.Json.JsonWrapper.DeserializeObject<CloudscriptErrorData>(PlayFab.Json.JsonWrapper.SerializeObject(scriptResult.Logs[i].Data));
                    // An error entry whose data has no apiError object gets only the plain message
                    // line above.
                    if (cloudscriptError != null && cloudscriptError.apiError != null)
                        CustomDebug.LogError("Code: " + cloudscriptError.apiError.code + ", errorCode" + cloudscriptError.apiError.errorCode);
                }
            }
        }
    }

    public static void SetSpriteAlpha(this SpriteRenderer image, float newAlpha)
    {
        // Color is a struct, so the property value is copied, changed and assigned back. Changing
        // image.color.a directly would not compile.
        var tempColor = image.color;
        tempColor.a = newAlpha;
        image.color = tempColor;
    }

    public static void SetTextAlpha(this TMPro.TextMeshPro text, float newAlpha)
    {
        // The same copy, change and assign step as for sprites, so only alpha changes and RGB is
        // kept.
        var tempColor = text.color;
        tempColor.a = newAlpha;
        text.color = tempColor;
    }

    /// <summary>
    /// Sets the alpha at once on every SpriteRenderer and world-space TextMeshPro under baseObject.
    /// GetComponentsInChildren includes baseObject itself but, by default, skips inactive children.
    /// </summary>
    public static void SetAllChildrenAlpha(GameObject baseObject, float newAlpha)
    {
        var sprites = baseObject.GetComponentsInChildren<SpriteRenderer>();
        if (sprites != null)
        {
            foreach (var item in sprites)
            {
                SetSpriteAlpha(item, newAlpha);
            }
        }

        var texts = baseObject.GetComponentsInChildren<TMPro.TextMeshPro>();
        if (texts != null)
        {
            foreach (var item in texts)
            {
                SetTextAlpha(item, newAlpha);
            }
        }
    }

    /// <summary>
    /// Same targets as SetAllChildrenAlpha, but each one gets a DOTween fade over timeToFade
    /// seconds. The method returns at once, and the tweens run over the following frames.
    /// </summary>
    public static void FadeAllChildren(GameObject baseObject, float newAlpha, float timeToFade)
    {
        var sprites = baseObject.GetComponentsInChildren<SpriteRenderer>();
        if (sprites != null)
        {
            foreach (var item in sprites)
            {
                // Each DOFade call starts its own tween. No sequence or callback is returned, so
                // the caller cannot wait on this fade through this method.
                item.DOFade(newAlpha, timeToFade);
            }
        }

        var texts = baseObject.GetComponentsInChildren<TMPro.TextMeshPro>();
        if (texts != null)
        {
            foreach (var item in texts)
            {
                item.DOFade(newAlpha, timeToFade);
            }
        }
    }

    /// <summary>
    /// Returns one asterisk per input character. For example, "abc" gives "***" and an empty string
    /// gives an empty result. A null input throws at the Length read.
    /// </summary>
    public static string TurnToAsterisk(string inputText)
    { 
        int charCount = inputText.Length;
        string resultText = string.Empty;
        for (int i = 0; i < charCount; i++)
        {
            // Each += builds a new string, so the work grows with the square of the length. This
            // is fine for short inputs such as passwords.
            resultText += "*";
        }
        return resultText;
    }

    public static bool IsCustomAbility(AbilityTrigger trigger)
    {
        // The listed triggers fall through to one true result. Any trigger not listed, including
        // values added to the enum later, returns false.
        switch (trigger)
        {
            case AbilityTrigger.TurnStart:
            case AbilityTrigger.TurnStartPlayer:
            case AbilityTrigger.OtherCardPlayed:
            case AbilityTrigger.WhileInPlay:
            case AbilityTrigger.TurnEnd:
            case AbilityTrigger.UnitAttack:
            case AbilityTrigger.UnitDamaged:
            case AbilityTrigger.UnitHealed:
            case AbilityTrigger.OtherUnitDeath:
            case AbilityTrigger.OtherCardPerfection:
            case AbilityTrigger.TurnStarted:
            case AbilityTrigger.UnitDeathByPoison:
            case AbilityTrigger.UnitDeathByAbility:
			case AbilityTrigger.UnitDamagedByAbility:
            case AbilityTrigger.OtherUnitSummoned:
            case AbilityTrigger.TriggerOnceIfBoardCriteria:
            case AbilityTrigger.WhileInPlayVariable:
                return true;
            default:
                return false;
        }
    }

    public static List<CardScript> ShuffleCardList(List<CardScript> deck, MatchData matchData)
    {
        List<CardScript> randomizedCards = new List<CardScript>();
        // GetRandomOrder returns a permutation of 0 to Count-1. Reading deck through it builds a
        // new shuffled list and leaves the input list's order unchanged.
        int[] locations = GetRandomOrder(deck.Count, matchData);
        for (int i = 0; i < locations.Length; i++)
        {
            randomizedCards.Add(deck[locations[i]]);
        }
        return randomizedCards;
    }

    public static List<RawCardScript> ShuffleRawCardList(List<RawCardScript> deck, MatchData matchData)
    {
        List<RawCardScript> randomizedCards = new List<RawCardScript>();
        // Same steps as ShuffleCardList, for the raw card type. The same matchData passed in takes
        // a draw from the same random source.
        int[] locations = GetRandomOrder(deck.Count, matchData);
        for (int i = 0; i < locations.Length; i++)
        {
            randomizedCards.Add(deck[locations[i]]);
        }
        return randomizedCards;
    }

    /// <summary>
    /// Builds a random permutation of 0 to numElements-1. Step i draws r from 0 up to numElements-i
    /// (exclusive) and takes the r-th index not yet used. For example, with 3 elements, a draw of 1
    /// takes index 1. A second draw of 1 skips used 1 and takes 2, and the last draw of 0 takes 0,
    /// giving [1,2,0].
    /// </summary>
    public static int[] GetRandomOrder(int numElements, MatchData matchData)
    {
        int[] thisRandomOrder = new int[numElements];
        bool[] thisBoolOrder = new bool[numElements];
        // Starts every slot as unfilled and every index as unused. A count of 0 returns an empty
        // array.
        for (int i = 0; i < thisBoolOrder.Length; i++)
        {
            thisRandomOrder[i] = -1;
            thisBoolOrder[i] = false;
        }

        for (int i = 0; i < numElements; i++)
        {
            int thisRandomValue;
            // A match's own random source is used when one is given, so shuffles inside a match
            // come from matchData.GetRandomInt. Without one, UnityEngine.Random is used.
            if (matchData != null)
            {
                thisRandomValue = matchData.GetRandomInt(0, numElements - i);
            }
            else
            {
                // The int overload of Random.Range excludes its upper bound, so the value lies
                // from 0 to numElements-i-1, the number of indices still unused.
                thisRandomValue = Random.Range(0, numElements - i);
            }

            // thisTargetLocation walks over every index. thisRealLocation counts only the unused
            // ones, so the loop stops on the unused index whose rank equals the drawn value.
            int thisRealLocation = -1, thisTargetLocation = -1;
            bool reachTarget = false;
            while (!reachTarget)
            {
                thisTargetLocation++;
                if (!thisBoolOrder[thisTargetLocation])
                {
                    thisRealLocation++;
                }
                if (thisRealLocation == thisRandomValue)
                {
                    reachTarget = true;
                }
            }

            thisRandomOrder[i] = thisTargetLocation;
            // Marking the index used removes it from later walks, which is what keeps the result
            // free of repeats.
            thisBoolOrder[thisTargetLocation] = true;
        }
        return thisRandomOrder;
    }

    public static bool IsPlayerAffected(bool isPlayer, PlayersAffected playersAffected)
    {
        if (isPlayer)
        {
            // Both matches either side. Self matches only the player, and Enemy only the opponent.
            return playersAffected == PlayersAffected.Both || playersAffected == PlayersAffected.Self;
        }
        return playersAffected == PlayersAffected.Both || playersAffected == PlayersAffected.Enemy;
    }

    /// <summary>
    /// Looks up a fixed position for each slot in hands of 2 to 10 cards. The x values rise from
    /// left to right and y arches upward toward the middle. Every position uses z of -1.
    /// </summary>
    public static Vector3 GetCardInHandPos(int cardIndex, int cardsInHand)
    {
        float zCoord = -1;
        // Any count without a table, including 0, 1 and more than 10, gets the single centred
        // position (0, 0.25).
        switch (cardsInHand)
        {
            case 2:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-0.9f, 0.2f, zCoord);
                    case 1:
                        return new Vector3(0.9f, 0.2f, zCoord);
                    default:
                        // An index outside the hand's table is logged and falls out of the switch
                        // to Vector3.zero at the end, not the centred fallback.
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 3:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-2.1f, 0.2f, zCoord);
                    case 1:
                        return new Vector3(0f, 0.25f, zCoord);
                    case 2:
                        return new Vector3(2.1f, 0.1f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 4:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3f, 0.1f, zCoord);
                    case 1:
                        return new Vector3(-1f, 0.3f, zCoord);
                    case 2:
                        return new Vector3(1f, 0.3f, zCoord);
                    case 3:
                        return new Vector3(3f, 0.08f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 5:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3.7f, 0f, zCoord);
                    case 1:
                        return new Vector3(-1.85f, 0.25f, zCoord);
                    case 2:
                        return new Vector3(0.05f, 0.33f, zCoord);
                    case 3:
                        return new Vector3(1.95f, 0.25f, zCoord);
                    case 4:
                        return new Vector3(3.7f, 0f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 6:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3.7f, 0f, zCoord);
                    case 1:
                        return new Vector3(-2.25f, 0.2f, zCoord);
                    case 2:
                        return new Vector3(-0.75f, 0.3f, zCoord);
                    case 3:
                        return new Vector3(0.7f, 0.3f, zCoord);
                    case 4:
                        return new Vector3(2.2f, 0.18f, zCoord);
                    case 5:
                        return new Vector3(3.7f, -0.05f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 7:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3.7f, -0.05f, zCoord);
                    case 1:
                        return new Vector3(-2.5f, 0.15f, zCoord);
                    case 2:
                        return new Vector3(-1.25f, 0.27f, zCoord);
                    case 3:
                        return new Vector3(0f, 0.3f, zCoord);
                    case 4:
                        return new Vector3(1.25f, 0.23f, zCoord);
                    case 5:
                        return new Vector3(2.5f, 0.1f, zCoord);
                    case 6:
                        return new Vector3(3.7f, -0.15f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 8:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3.7f, -0.12f, zCoord);
                    case 1:
                        return new Vector3(-2.65f, 0.08f, zCoord);
                    case 2:
                        return new Vector3(-1.6f, 0.22f, zCoord);
                    case 3:
                        return new Vector3(-0.55f, 0.3f, zCoord);
                    case 4:
                        return new Vector3(0.55f, 0.28f, zCoord);
                    case 5:
                        return new Vector3(1.6f, 0.2f, zCoord);
                    case 6:
                        return new Vector3(2.65f, 0.05f, zCoord);
                    case 7:
                        return new Vector3(3.7f, -0.2f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 9:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3.8f, -0.15f, zCoord);
                    case 1:
                        return new Vector3(-2.85f, 0.06f, zCoord);
                    case 2:
                        return new Vector3(-1.9f, 0.2f, zCoord);
                    case 3:
                        return new Vector3(-0.95f, 0.28f, zCoord);
                    case 4:
                        return new Vector3(0f, 0.3f, zCoord);
                    case 5:
                        return new Vector3(0.95f, 0.26f, zCoord);
                    case 6:
                        return new Vector3(1.9f, 0.18f, zCoord);
                    case 7:
                        return new Vector3(2.85f, 0.05f, zCoord);
                    case 8:
                        return new Vector3(3.8f, -0.2f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 10:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(-3.8f, -0.16f, zCoord);
                    case 1:
                        return new Vector3(-2.95f, 0.04f, zCoord);
                    case 2:
                        return new Vector3(-2.1f, 0.18f, zCoord);
                    case 3:
                        return new Vector3(-1.25f, 0.28f, zCoord);
                    case 4:
                        return new Vector3(-0.4f, 0.31f, zCoord);
                    case 5:
                        return new Vector3(0.45f, 0.3f, zCoord);
                    case 6:
                        return new Vector3(1.3f, 0.26f, zCoord);
                    case 7:
                        return new Vector3(2.15f, 0.18f, zCoord);
                    case 8:
                        return new Vector3(3f, 0.05f, zCoord);
                    case 9:
                        return new Vector3(3.8f, -0.17f, zCoord);
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;

            default:
                // This fallback makes every slot in an untabled hand share one position.
                return new Vector3(0f, 0.25f, zCoord);
        }
        // Only out-of-range indices for hands of 2 to 10 cards reach this line.
        return Vector3.zero;
    }

    public static int GetClosestInHandSlot(Vector2 pos, int cardsInHand)
    {
        // Returns the slot whose x is nearest pos.x, and y is ignored. For example, with 3 cards
        // and x = 1.5, the distances are 3.6, 1.5 and 0.6, so slot 2 wins. With 0 cards the loop
        // does not run and 0 is returned.
        int slotIndex = 0;
        float minDistance = 1000000;
        for (int i = 0; i < cardsInHand; i++)
        {
            var currentPos = SupportMethods.GetCardInHandPos(i, cardsInHand);
            float delta = Mathf.Abs(pos.x - currentPos.x);
            // A strict less-than keeps the first slot on ties. For an untabled hand size, where
            // every slot shares one position, the result is always 0.
            if (delta < minDistance)
            {
                minDistance = delta;
                slotIndex = i;
            }
        }
        return slotIndex;
    }

    /// <summary>
    /// Returns a tilt in whole degrees for each slot, using the same hand sizes as
    /// GetCardInHandPos. For the player, left cards get small positive angles and right cards get
    /// values just under 360. The opponent's values run the other way, so the fan faces the other
    /// side.
    /// </summary>
    public static int GetCardInHandRotation(int cardIndex, int cardsInHand, bool isPlayer)
    {
        switch (cardsInHand)
        {
            case 2:
                switch (cardIndex)
                {
                    case 0:
                        // Values near 360 are small tilts the other way. For example, 354 is the
                        // same turn as -6 degrees.
                        return (isPlayer) ? 6 : 357;
                    case 1:
                        return (isPlayer) ? 354 : 3;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 3:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 7 : 355;
                    case 1:
                        // The middle card of an odd-sized hand is upright for both sides, so no
                        // isPlayer check is needed.
                        return 0;
                    case 2:
                        return (isPlayer) ? 353 : 5;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 4:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 10 : 352;
                    case 1:
                        return (isPlayer) ? 4 : 354;
                    case 2:
                        return (isPlayer) ? 357 : 2;
                    case 3:
                        return (isPlayer) ? 350 : 8;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 5:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 12 : 350;
                    case 1:
                        return (isPlayer) ? 6 : 355;
                    case 2:
                        return 0;
                    case 3:
                        return (isPlayer) ? 354 : 4;
                    case 4:
                        return (isPlayer) ? 348 : 10;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 6:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 15 : 350;
                    case 1:
                        return (isPlayer) ? 8 : 354;
                    case 2:
                        return (isPlayer) ? 3 : 358;
                    case 3:
                        return (isPlayer) ? 358 : 2;
                    case 4:
                        return (isPlayer) ? 353 : 6;
                    case 5:
                        return (isPlayer) ? 346 : 10;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 7:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 15 : 347;
                    case 1:
                        return (isPlayer) ? 9 : 352;
                    case 2:
                        return (isPlayer) ? 4 : 355;
                    case 3:
                        return 0;
                    case 4:
                        return (isPlayer) ? 356 : 3;
                    case 5:
                        return (isPlayer) ? 351 : 6;
                    case 6:
                        return (isPlayer) ? 346 : 11;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 8:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 15 : 347;
                    case 1:
                        return (isPlayer) ? 11 : 352;
                    case 2:
                        return (isPlayer) ? 7 : 356;
                    case 3:
                        return (isPlayer) ? 3 : 358;
                    case 4:
                        return (isPlayer) ? 358 : 2;
                    case 5:
                        return (isPlayer) ? 353 : 5;
                    case 6:
                        return (isPlayer) ? 349 : 9;
                    case 7:
                        return (isPlayer) ? 342 : 13;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 9:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 17 : 345;
                    case 1:
                        return (isPlayer) ? 12 : 347;
                    case 2:
                        return (isPlayer) ? 8 : 352;
                    case 3:
                        return (isPlayer) ? 4 : 355;
                    case 4:
                        return 0;
                    case 5:
                        return (isPlayer) ? 357 : 2;
                    case 6:
                        return (isPlayer) ? 353 : 6;
                    case 7:
                        return (isPlayer) ? 348 : 10;
                    case 8:
                        return (isPlayer) ? 342 : 21;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;
            case 10:
                switch (cardIndex)
                {
                    case 0:
                        return (isPlayer) ? 20 : 345;
                    case 1:
                        return (isPlayer) ? 16 : 347;
                    case 2:
                        return (isPlayer) ? 11 : 351;
                    case 3:
                        return (isPlayer) ? 6 : 354;
                    case 4:
                        return (isPlayer) ? 3 : 357;
                    case 5:
                        return (isPlayer) ? 358 : 1;
                    case 6:
                        return (isPlayer) ? 355 : 3;
                    case 7:
                        return (isPlayer) ? 351 : 6;
                    case 8:
                        return (isPlayer) ? 347 : 9;
                    case 9:
                        return (isPlayer) ? 342 : 14;
                    default:
                        CustomDebug.LogError("Error in method GetCardInHandPos, params: cardIndex = " + cardIndex + ", cardsInHand: " + cardsInHand);
                        break;
                }
                break;

            default:
                // Hand sizes without a table are not tilted. An out-of-range index also ends at 0
                // below.
                return 0;
        }
        return 0;
    }

    /// <summary>
    /// Places mulligan cards in one row at a fixed height. Index 0 is on the right at positive x,
    /// the reverse of hand order. The spacing is 4 units for 2 and 4 cards, 4.3 for 3 cards and
    /// 3.525 for 5 cards.
    /// </summary>
    public static Vector3 GetCardInMulliganPos(int cardIndex, int cardsInMulligan)
    {
        float yCoord = 0.3f;
        float zCoord = -1;

        // Counts other than 2 to 5 put every card at the centre. An index outside a table also
        // falls through to the centre, and it is not logged as it is in the hand methods.
        switch (cardsInMulligan)
        {
            case 2:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(2f, yCoord, zCoord);
                    case 1:
                        return new Vector3(-2f, yCoord, zCoord);
                }
                break;
            case 3:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(4.3f, yCoord, zCoord);
                    case 1:
                        return new Vector3(0f, yCoord, zCoord);
                    case 2:
                        return new Vector3(-4.3f, yCoord, zCoord);
                }
                break;
            case 4:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(6f, yCoord, zCoord);
                    case 1:
                        return new Vector3(2f, yCoord, zCoord);
                    case 2:
                        return new Vector3(-2f, yCoord, zCoord);
                    case 3:
                        return new Vector3(-6f, yCoord, zCoord);
                }
                break;
            case 5:
                switch (cardIndex)
                {
                    case 0:
                        return new Vector3(7.05f, yCoord, zCoord);
                    case 1:
                        return new Vector3(3.525f, yCoord, zCoord);
                    case 2:
                        return new Vector3(0f, yCoord, zCoord);
                    case 3:
                        return new Vector3(-3.525f, yCoord, zCoord);
                    case 4:
                        return new Vector3(-7.05f, yCoord, zCoord);
                }
                break;

            default:
                return new Vector3(0f, yCoord, zCoord);
        }
        return new Vector3(0f, yCoord, zCoord);
    }

    /// <summary>
    /// Shuffles the list in place with a Fisher–Yates pass and returns the same instance, so the
    /// caller's list is changed too.
    /// </summary>
    public static List<string> RandomizeList(List<string> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            var temp = list[i];
            // Random.Range with int bounds excludes the maximum, so the swap partner comes from i
            // to Count-1. Allowing i itself lets a card stay in place, which keeps every order
            // equally likely.
            int randomIndex = Random.Range(i, list.Count);
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }

        return list;
    }

    public static void ChangeParticleFXStateAnimController (GameObject obj, bool state)
    {
        // Objects without a MenuAnimController are skipped without error.
        MenuAnimController _temp = obj.GetComponent<MenuAnimController>();
        if (_temp != null)
            _temp.ChangeParticleFXState(state);
    }
}

/// <summary>
/// The target type for error log data in DisplayCloudScriptLogs. Its field name apiError is the key
/// read from the log's JSON.
/// </summary>
public class CloudscriptErrorData
{
    public ApiError apiError;
}

/// <summary>
/// Holds the nested error fields read from a Cloud Script error log. Only code and errorCode are
/// printed by DisplayCloudScriptLogs.
/// </summary>
public class ApiError
{
    public int code;
    /// <summary>
    /// errorCode is typed as PlayFabErrorCode, so it prints as an enum name rather than as a bare
    /// number.
    /// </summary>
    public PlayFab.PlayFabErrorCode errorCode;
    public string errorMessage;
}
