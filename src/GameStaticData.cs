/*
 * Holds the game's shared settings, login state and tuning constants as static fields, plus static
 * helpers that other code calls to look up values or format text. Most helpers are lookups: enums
 * map to localization keys, sounds, sort orders or currency codes. When a translation is empty,
 * the helper falls back to the raw name or a default term. The sorting-layer helpers walk a
 * GameObject hierarchy depth first, and resolve each layer name through `GetLayerId` before
 * applying it to TextMeshPro renderers. `FillClanTagsData` parses dot-separated clan tag strings
 * into separate fields. The static state is shared across the process and is read and written
 * directly by callers, with no locking.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Useful values necessary for the game, but not suited for diferent projects
/// </summary>
public class GameStaticData
{
    /// <summary>
    /// The current login credentials and provider flag; `ClearLoginDetails` resets them, together
    /// with the device id override.
    /// </summary>
    public static string loginName;
    public static string loginPassword;
    public static bool loginWithGoogle;
    /// <summary>
    /// An optional device id override; while it is null or empty, `DeviceId` falls back to the
    /// system identifier.
    /// </summary>
    private static string localDeviceId;
    /// <summary>
    /// A second set of login fields held beside the current ones; nothing in this class reads or
    /// writes them.
    /// </summary>
    public static string previousLoginName;
    public static string previousLoginPassword;
    public static bool previousLoginWithGoogle;
    public static string gpgsId;

    public static readonly float devWaitForHumanSec = 9f;    // 3 turns for opponment => ~3 secs * 3
    public static readonly float betaWaitForHumanSec = 12f;    // 3 turns for opponment => ~3 secs * 3
    public static readonly int maxSessionLengthHours = 10;
    public static bool showPlaceholderSign = true;

    public static readonly string iosGwUrl = "https://store.example/developer/publisher/id000000000";
    public static readonly string privacyPolicyUrl = "http://studio.example/privacy";
    public static readonly string twitterUrl = "https://twitter.com/HorusLegions/";
    public static readonly string facebookUrl = "https://www.facebook.com/HorusLegions/";
    public static readonly string discordUrl = "https://discord.gg/7JQC7KG";
    public static readonly string botPlayfabId = "AI";


    public static float camResAdjust = 1f;
    public static float normalCamSize = 6.67f;
    public static bool outOfBounds = false;
    public static float normalPerspectiveCamField = 41f;
    public static float aspectAdjustNorm = 1f;

    /// <summary>
    /// The number of cards in a full deck; `CardDeck.EmptySlotsCount` measures free slots against
    /// this value.
    /// </summary>
    public const int deckSize = 30;

    public static readonly int minPointsForLodgeReward = 0;
    private static bool _musicOn = true;
    private static bool _soundFxOn = true;
    private static bool _disableParticles = false;
    /// <summary>
    /// Plain wrappers over the private backing fields, with no side effects; `GetStaticSound` reads
    /// `soundFxOn` on every call.
    /// </summary>
    public static bool musicOn
    {
        get { return _musicOn; }
        set { _musicOn = value; }
    }
    public static bool soundFxOn
    {
        get { return _soundFxOn; }
        set { _soundFxOn = value; }
    }
    public static bool disableParticles
    {
        get { return _disableParticles; }
        set { _disableParticles = value; }
    }
    public static bool notificationsOn = true;
    public static bool crateNotificationsOn = false;
    public static bool chatInvisibleModeOn = false;
    public static bool friendlyBattle = false;
    public static float timeToDisconnectAfterPause = 8f;
    public static readonly string keychainId = "HorusLegionsId";

    public static int languageVersion = 0;

    /// <summary>
    /// A five-entry table of buy values; callers index it directly, so an index outside 0–4 throws.
    /// </summary>
    public static readonly int[] cardBuyValue = { 0, 20, 100, 400, 1600 };


    public static int customDeckCreationDeckIndex = -1;

    public static SoundAssetCollection soundCollection;

    public static readonly int DefaultLayer = 0;
    public static readonly int AboveShaderElementLayer = 20;
    public static readonly int SettingsLayer = 23;

    public static readonly int maxCardsCopiesInDeck = 2;
    public static readonly int maxLegendaryCopiesInDeck = 1;

    public static readonly int minLevelForRanked = 1;
    public static readonly int minLevelForPractice = 1;

    public static readonly int maxMinInBackground = 5;
    public static readonly int maxHoursLoggedIn = 16;

    /// <summary>
    /// 86400 is 24 × 60 × 60 seconds, and `millisPerDay` is the same span times 1000.
    /// </summary>
    public static readonly int secsInXpDay = 86400;
    public static readonly int millisPerDay = 86400000;
    public static readonly float timeBetweenCharsTypewriter = 0.01f;

    /// <summary>
    /// Sorting-layer ids returned by `GetLayerId`; `SetSortingLayer` assigns them to
    /// `sortingLayerID` on TextMeshPro renderers.
    /// </summary>
    private static readonly int DefaultLayerID = 0;
    private static readonly int BackgroundLayerID = 1954195551;
    private static readonly int ElementsLayerID = 229362899;
    private static readonly int OverElementsLayerID = 952166135;
    private static readonly int HandLayerID = 2099470215;
    private static readonly int HandMovingLayerID = 887547619;
    private static readonly int GameFXLayerID = 2007638115;
    private static readonly int SettingsID = 2044756397;
    private static readonly int BlockingID = -2008831743;

    public static readonly int dropPodAttack = 0;        // Attack the player will get from damanging a player
    public static readonly int dropPodMaxHealth = 2;
    public static readonly int guildMaxUsers = 20;
    public static readonly int refreshUserDataTime = 15;
    public static readonly float TimeToClosePopups = 1f;

    /// <summary>
    /// These are only opening rich-text tags, so the code that appends text must add the matching
    /// closing tags.
    /// </summary>
    public static string chatColorGreen = "<color=green>";
    public static string chatColorWhite = "<color=white>";
    public static string chatColorLightBlue = "<color=#AED6F1>";
    public static string chatColorLightOrange = "<color=#F5CBA7>";
    public static string chatDateSize = "<i><size=-4>";


    public static int PositionToShowItAfterSeasonEnd = 200;

    /// <summary>
    /// Indexed by player tier through `GetEndSeasonPlayerPercentage`, which clamps tiers past the
    /// end to the last entry.
    /// </summary>
    public static int[] PercentageTopToPlayersFromTier = { 80, 50, 30, 15, 5, 1 };

    public static int maxItemsToShowInChat = 150;

    public static float timeToUpdateCounter = 2f;

    public static int totalCustomDecks = 30;

    public static int maxTranslateTaps = 5;

    public static int maxFriends = 200;

    public static bool showHUDUI = true;
    /// <summary>
    /// Index 0 is Neutral, they can be in any deck
    /// </summary>
    public static CardArmy[] neutralArmies = { CardArmy.Neutral, CardArmy.ImperialArmy, CardArmy.Mechanicum, CardArmy.Chaos };

    public static readonly int nullDummyValue = -10000000;
    public static readonly string playFabCatalog = "2";

    /// <summary>
    /// Returns the override when one is set, otherwise Unity's `SystemInfo.deviceUniqueIdentifier`.
    /// Setting an empty string brings back the system value.
    /// </summary>
    public static string DeviceId
    {
        get
        {
            if (!string.IsNullOrEmpty(localDeviceId))
            {
                return localDeviceId;
            }
            return SystemInfo.deviceUniqueIdentifier;
        }
        set
        {
            CustomDebug.Log("Set device id to " + value);
            localDeviceId = value;
        }
    }

    /// <summary>
    /// Assigning an empty `DeviceId` clears the override, so after this call the device id falls
    /// back to the system identifier.
    /// </summary>
    public static void ClearLoginDetails()
    {
        loginPassword = string.Empty;
        loginName = string.Empty;
        loginWithGoogle = false;
        gpgsId = string.Empty;
        DeviceId = string.Empty;
    }

    /// <summary>
    /// Rarity 4 allows 1 copy and any other rarity allows 2, so GetMaxCopiesInDeck(4) returns 1 and
    /// GetMaxCopiesInDeck(3) returns 2.
    /// </summary>
    public static int GetMaxCopiesInDeck(int rarity)
    {
        return (rarity == 4) ? (maxLegendaryCopiesInDeck) : (maxCardsCopiesInDeck);
    }

    /// <summary>
    /// Only the upper bound is clamped: tier 2 gives 30, tier 9 logs an error and gives the last
    /// entry, 1. A negative tier indexes out of range.
    /// </summary>
    public static int GetEndSeasonPlayerPercentage(int playerTier)
    {
        if (playerTier >= PercentageTopToPlayersFromTier.Length)
        {
            CustomDebug.LogError("Player tier bigger than percentages array");
            return PercentageTopToPlayersFromTier[PercentageTopToPlayersFromTier.Length - 1];
        }
        else
        {
            return PercentageTopToPlayersFromTier[playerTier];
        }
    }

    /// <summary>
    /// Non-card items and heroes are capped at 1. Other cards follow the deck copy rule, 1 for
    /// rarity 4 and 2 otherwise.
    /// </summary>
    public static int GetMaxCopiesObtainableItem(ObtainableItem item)
    {
        if (item.itemType != ObtainableItemType.card)
        {
            return 1;
        }

        // The cast assumes every item whose type is `card` is a `RawCardScript`; any other
        // card-type object throws here.
        RawCardScript rCard = (RawCardScript)item;
        if (rCard.cardType == CardTypeOptions.Hero)
        {
            return 1;
        }
        else
        {
            return item.cardRarity == 4 ? maxLegendaryCopiesInDeck : maxCardsCopiesInDeck;
        }
    }

    /// <summary>
    /// Maps each crate sprite to its star level, 1 to 3, by the numeric suffix of the enum name.
    /// Any sprite not listed returns 0.
    /// </summary>
    public static int GetStarCount(CratePrizeSprite tier)
    {
        switch (tier)
        {
            case CratePrizeSprite.CrateBlue1:
            case CratePrizeSprite.CrateRed1:
            case CratePrizeSprite.CrateGold1:
            case CratePrizeSprite.CrateGrey1:
            case CratePrizeSprite.CrateGreen1:
                return 1;
            case CratePrizeSprite.CrateBlue2:
            case CratePrizeSprite.CrateRed2:
            case CratePrizeSprite.CrateGold2:
            case CratePrizeSprite.CrateGrey2:
            case CratePrizeSprite.CrateGreen2:
                return 2;
            case CratePrizeSprite.CrateBlue3:
            case CratePrizeSprite.CrateRed3:
            case CratePrizeSprite.CrateGold3:
            case CratePrizeSprite.CrateGrey3:
            case CratePrizeSprite.CrateGreen3:
                return 3;
            default:
                return 0;
        }
    }

    public static string CardArmyToString(CardArmy army)
    {
        return I2.Loc.LocalizationManager.GetTranslation(GetCardArmyTerm(army));
    }

    /// <summary>
    /// Builds the localization term from the enum name, so renaming a `CardArmy` member changes the
    /// key that is looked up.
    /// </summary>
    public static string GetCardArmyTerm(CardArmy army)
    {
        return "MainMenu/General/ArmyName/" + army;
    }

    /// <summary>
    /// An empty translation for the faction falls back to the Neutral faction text.
    /// </summary>
    public static string GetEventFactionName(EventArmy army)
    {
        string term = I2.Loc.LocalizationManager.GetTranslation("Event_Description/Factions/" + army.ToString());
        if (string.IsNullOrEmpty(term))
        {
            return I2.Loc.LocalizationManager.GetTranslation("Event_Description/Factions/Neutral");
        }
        return term;
    }

    /// <summary>
    /// Builds a TextMeshPro inline sprite tag named after the army. Neutral and Loyalist both reuse
    /// the ImperialArmy sprite.
    /// </summary>
    public static string CardArmyEventToTextSprite(EventArmy army)
    {
        switch (army)
        {
            case EventArmy.Neutral:
            case EventArmy.Loyalist:
                return "<sprite name=\"" + EventArmy.ImperialArmy.ToString() + "\">";
            default:
                return "<sprite name=\"" + army.ToString() + "\">";
        }
    }

    /// <summary>
    /// Both limits are inclusive. With `maxHoursLoggedIn` at 16, a login 16.0 hours before
    /// `DateTime.Now` already counts as exceeded. With `maxMinInBackground` at 5, five paused
    /// minutes also counts. `loginTime` must be local time, because it is compared against
    /// `DateTime.Now`.
    /// </summary>
    public static bool IsSessionTimeExceeded(DateTime loginTime, double minutesPaused = 0)
    {
        if ((DateTime.Now - loginTime).TotalHours >= maxHoursLoggedIn)
        {
            CustomDebug.LogWarning("Session tim exceeded");
            return true;
        }

        if (minutesPaused >= maxMinInBackground)
        {
            CustomDebug.LogWarning("Max paused time exceeded");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Treats null, empty and a fixed set of placeholder strings as a bot opponent; the comparison
    /// is case-sensitive except for the two spellings of "bot".
    /// </summary>
    public static bool IsBotId(string enemyId)
    {
        return (string.IsNullOrEmpty(enemyId) || enemyId == string.Empty || enemyId == "AI" || enemyId == "Bot" || enemyId == "bot" || enemyId == "enemyId" || enemyId == "null");
    }

    /// <summary>
    /// Currency codes used by this class; any currency not listed falls back to the coins code
    /// "C1".
    /// </summary>
    public static string GetCurrencyKey(GameCurrency currency)
    {
        switch (currency)
        {
            case GameCurrency.coins:
                return "C1";
            case GameCurrency.gems:
                return "C2";
            case GameCurrency.tickets:
                return "C3";
            default:
                return "C1";
        }
    }

    /// <summary>
    /// The key is the PlayFab error enum name under "PlayfabErrors/". A missing translation yields
    /// text such as "Error AccountNotFound (Not localized)".
    /// </summary>
    public static string GetLocalizedPlayfabError(PlayFabErrorCode error)
    {
        Debug.Log("GetLocalizedPlayfabError: " + error);

        string key = I2.Loc.LocalizationManager.GetTranslation("PlayfabErrors/" + error.ToString(), true, 0, true, false);
        return string.IsNullOrEmpty(key) ? "Error " + error + " (Not localized)" : key;
    }

    /// <summary>
    /// True for both sentenced damage kinds, plain and combat.
    /// </summary>
    public static bool IsSentencedDamage(DamageType dmg)
    {
        switch (dmg)
        {
            case DamageType.Sentenced:
            case DamageType.SentencedCombat:
                return true;
            default: return false;
        }
    }

    /// <summary>
    /// Returns order in which we want cards to be displayed
    /// </summary>
    /// <param name="army"></param>
    /// <returns></returns>
    public static int GetArmyOrder(CardArmy army)
    {
        // Sort keys are spaced 10 apart from Neutral's 101, so a list ordered by this value puts
        // Neutral and the three shared armies before the faction armies.
        switch (army)
        {
            case CardArmy.Neutral: return 101;
            case CardArmy.ImperialArmy: return 110;
            case CardArmy.Mechanicum: return 120;
            case CardArmy.Chaos: return 130;
            case CardArmy.SonsOfHorus: return 140;
            case CardArmy.EmperorsChildren: return 150;
            case CardArmy.DeathGuard: return 160;
            case CardArmy.WorldEaters: return 170;
            case CardArmy.IronHands: return 180;
            case CardArmy.Salamanders: return 190;
            case CardArmy.RavenGuard: return 200;
            default:
                {
                    CustomDebug.LogError("Can't find GetArmyOrder for army " + army);
                    // An army without an entry logs an error and sorts by its raw enum value.
                    return (int)army;
                }
        }
    }

    /// <summary>
    /// Returns click layer
    /// If button has this layer it will work ingame
    /// </summary>
    /// <returns></returns>
    public static int GetLayerId(string layerName)
    {
        // Layer names are matched exactly and case-sensitively.
        switch (layerName)
        {
            case "Default":
                {
                    return DefaultLayerID;
                }
            case "Background":
                {
                    return BackgroundLayerID;
                }
            case "Elements":
                {
                    return ElementsLayerID;
                }
            case "Hand":
                {
                    return HandLayerID;
                }
            case "Blocking":
                {
                    return BlockingID;
                }
            case "GameFX":
                {
                    return GameFXLayerID;
                }
            case "Settings":
                {
                    return SettingsID;
                }
            case "OverElements":
                {
                    return OverElementsLayerID;
                }
            case "HandMoving":
                {
                    return HandMovingLayerID;
                }
            default:
                {
                    CustomDebug.LogError("Undefined GetLayerId for layerName: " + layerName);
                    // An unknown name logs an error and falls back to the Elements id.
                    return ElementsLayerID;
                }
        }
    }

    public static bool IsNeutralArmy(CardArmy army)
    {
        return neutralArmies.Contains(army);
    }

    /// <summary>
    /// Moves gameObject to certain layer
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="newLayer"></param>
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Walks the hierarchy in the same depth-first order as `SetLayerRecursively`, applying
    /// `SetSortingLayer` to every object.
    /// </summary>
    public static void SetSortingLayerRecursively(GameObject obj, string layerName)
    {
        if (null == obj)
        {
            return;
        }
        SetSortingLayer(obj, layerName);
        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetSortingLayerRecursively(child.gameObject, layerName);
        }
    }

    /// <summary>
    /// Text and submesh renderers get the numeric id from `GetLayerId`, while a `SpriteRenderer`
    /// gets the name itself. An unknown name therefore puts text on Elements but passes the raw
    /// name to the sprite.
    /// </summary>
    private static void SetSortingLayer(GameObject obj, string layerName)
    {
        if (obj == null)
        {
            return;
        }
        int newLayerId = GetLayerId(layerName);

        TMPro.TextMeshPro tmproComp = obj.GetComponent<TMPro.TextMeshPro>();
        if (tmproComp != null)
        {
            tmproComp.sortingLayerID = newLayerId;
        }

        TMPro.TMP_SubMesh tmproSubComp = obj.GetComponent<TMPro.TMP_SubMesh>();
        if (tmproSubComp != null)
        {
            MeshRenderer tmproMeshRendComp = tmproSubComp.GetComponent<MeshRenderer>();
            if (tmproMeshRendComp != null)
            {
                tmproMeshRendComp.sortingLayerID = newLayerId;
            }
        }

        var spriteRender = obj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            spriteRender.sortingLayerName = layerName;
        }
    }

    /// <summary>
    /// Returns null when no sound collection is assigned, when sound effects are off, or for
    /// `none`. Callers must handle a null result.
    /// </summary>
    public static SoundAsset GetStaticSound(ButtonSounds buttonSound)
    {
        if (soundCollection == null || !soundFxOn)
        {
            return null;
        }

        switch (buttonSound)
        {
            case ButtonSounds.none:
                return null;
            case ButtonSounds.cancelButton:
                return soundCollection.cancelButton;
            case ButtonSounds.normalButton:
                return soundCollection.normalButton;
            case ButtonSounds.normalButtonYellow:
                return soundCollection.normalButtonYellow;
            case ButtonSounds.normalButtonGreen:
                return soundCollection.normalButtonGreen;
            case ButtonSounds.xButton:
                return soundCollection.xButton;
            case ButtonSounds.toggleButton:
                return soundCollection.toogle;
            case ButtonSounds.infoButton:
                return soundCollection.infoButton;
            case ButtonSounds.selectButton:
                return soundCollection.selectItem;
            case ButtonSounds.popupNormal:
                return soundCollection.popupNormal;
            case ButtonSounds.popupPrize:
                return soundCollection.popupPrize;
            case ButtonSounds.popupSubtle:
                return soundCollection.popupSubtle;
            case ButtonSounds.tutorialTip:
                return soundCollection.tutorialTip;
            case ButtonSounds.intro:
                return soundCollection.gameIntro;
            case ButtonSounds.prebattleTipOpen:
                return soundCollection.preBattleTipOpen;
            case ButtonSounds.prebattleTipClose:
                return soundCollection.preBattleTipClose;
            case ButtonSounds.holoSound:
                return soundCollection.holoButton;
            case ButtonSounds.mainMenuButton1:
                return soundCollection.menuChange1;
            case ButtonSounds.mainMenuButton2:
                return soundCollection.menuChange2;
            case ButtonSounds.inactiveSound:
                return soundCollection.clickEmptyGround;
            default:
                {
                    CustomDebug.LogError("Can't find buttonSound " + buttonSound);
                    return null;
                }

        }
    }

    /// <summary>
    /// Heroes are shown as "Warlord". Minions use their keyword. Tactics use their spell type, or
    /// the generic Tactic term when it is None. Whispers cards are labeled Reckoning or Whispers.
    /// Any other type logs a warning and returns an empty string.
    /// </summary>
    public static string CardRaceToString(RawCardScript card)
    {
        switch (card.cardType)
        {
            case CardTypeOptions.Hero:
                return I2.Loc.LocalizationManager.GetTranslation("Card_Race/Warlord");
            case CardTypeOptions.Minion:
                return MinionRaceToString(card.keyword);
            case CardTypeOptions.Tactic:
                return (card.spellType != SpellType.None) ? (I2.Loc.LocalizationManager.GetTranslation("Card_Race/" + card.spellType.ToString())) : (I2.Loc.LocalizationManager.GetTranslation("Card_Race/Tactic"));
            case CardTypeOptions.Whispers:
                return card.spellType == SpellType.Reckoning ? (I2.Loc.LocalizationManager.GetTranslation("Card_Race/Reckoning")) : (I2.Loc.LocalizationManager.GetTranslation("Card_Race/Whispers"));
            default:
                CustomDebug.LogWarning("CardRaceToString undefined for " + card.cardType);
                return string.Empty;
        }
    }

    public static string MinionRaceToString(Keyword race)
    {
        return I2.Loc.LocalizationManager.GetTranslation("Card_Race/" + race.ToString());
    }

    /// <summary>
    /// Uses `GetTermTranslation`, and shows the raw enum name when the term has no translation.
    /// </summary>
    public static string TraitNameToString(DefinedTrait ability)
    {
        string localized = I2.Loc.LocalizationManager.GetTermTranslation("Card_Trait/" + ability.ToString());
        if (string.IsNullOrEmpty(localized))
        {
            localized = ability.ToString();
        }
        return localized;
    }

    public static string GetTraitDesc(DefinedTrait trait)
    {
        string localized = I2.Loc.LocalizationManager.GetTermTranslation("CardTraitDescription/" + trait.ToString());
        if (string.IsNullOrEmpty(localized))
        {
            localized = trait.ToString();
        }
        return localized;
    }

    /// <summary>
    /// Falls back to the effect's own name when no translation exists.
    /// </summary>
    public static string GetEffectName(CardEffect effect)
    {
        string localized = I2.Loc.LocalizationManager.GetTranslation("Card_Name/" + effect.effectName);
        return string.IsNullOrEmpty(localized) ? effect.effectName : localized;
    }

    /// <summary>
    /// Prefers the localized `effectText`, falling back to the raw text. Without text, the
    /// description is built from `buffType`; any buff type not handled below returns an empty
    /// string.
    /// </summary>
    public static string GetEffectDesc(CardEffect effect)
    {
        if (!string.IsNullOrEmpty(effect.effectText))
        {
            string term = SupportMethods.ModifyLocalization(I2.Loc.LocalizationManager.GetTranslation("Card_Abilities/" + effect.effectText));
            return string.IsNullOrEmpty(term) ? effect.effectText : term;
        }
        string effectAbility = string.Empty;
        switch (effect.buffType)
        {
            case BuffType.addStats:
                // Positive values get an explicit plus sign and zero or negative values print as
                // is, so attack 2 and health -1 give "+2 / -1".
                string atkChange = ((effect.attackChange > 0) ? "+" + effect.attackChange : effect.attackChange.ToString());
                string healthChange = ((effect.healthChange > 0) ? "+" + effect.healthChange : effect.healthChange.ToString());
                effectAbility = atkChange + " / " + healthChange;
                break;
            case BuffType.addTrait:
                effectAbility += TraitNameToString(effect.trait);
                // Some traits carry a number: cleave and sentenced take it from `attackChange`,
                // maintenance from `costChange`, and survivor from `healthChange`. A cleave of 3
                // shows as the trait name followed by " 3".
                if (effect.trait == DefinedTrait.cleave || effect.trait == DefinedTrait.sentenced)
                {
                    effectAbility = effectAbility + " " + effect.attackChange;
                }
                if (effect.trait == DefinedTrait.maintenance)
                {
                    effectAbility = effectAbility + " " + effect.costChange;
                }
                if (effect.trait == DefinedTrait.survivor)
                {
                    effectAbility = effectAbility + " " + effect.healthChange;
                }
                break;
            case BuffType.removeTrait:
                effectAbility = I2.Loc.LocalizationManager.GetTranslation("Battle/Effect/RemoveTrait") + ": " + TraitNameToString(effect.trait);
                break;
            case BuffType.swapStats:
                effectAbility = I2.Loc.LocalizationManager.GetTranslation("Battle/Effect/SwapStats");
                break;
            case BuffType.changeRace:
                effectAbility = I2.Loc.LocalizationManager.GetTranslation("Battle/Effect/NewRace") + ": " + MinionRaceToString(effect.newRace);
                break;
            case BuffType.changeAbilityCost:
                string changeCostText = I2.Loc.LocalizationManager.GetTranslation("Battle/Effect/ChangeAbilityCost");
                string cost = ((effect.costChange > 0) ? "+" + effect.costChange : effect.costChange.ToString());
                if (!string.IsNullOrEmpty(changeCostText))
                {
                    // The placeholder "{[0]}" in the translation is replaced by the signed cost.
                    // If the translation is empty, the description stays empty.
                    effectAbility = changeCostText.Replace("{[0]}", cost);
                }
                break;
            case BuffType.setHealth:
                string setHpText = I2.Loc.LocalizationManager.GetTranslation("Battle/Effect/SetHealth");
                if (!string.IsNullOrEmpty(setHpText))
                {
                    effectAbility = setHpText.Replace("{[0]}", effect.healthChange.ToString());
                }
                break;
        }
        return effectAbility;
    }

    /// <summary>
    /// Only guild rank 10 counts; every other rank returns false.
    /// </summary>
    public static bool IsLegionary(int playerGuildRank)
    {
        if (playerGuildRank == 10)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each tag value is split on '.' and its third segment picks the kind, so every tag needs at
    /// least three segments, and a GuildId tag needs four. All outputs start empty or 0, so no tags
    /// leaves them that way.
    /// </summary>
    public static void FillClanTagsData(List<TagModel> tags, out string clanName, out string clanId, out int badgeId, out int region, out string description)
    {
        clanName = string.Empty;
        clanId = string.Empty;
        badgeId = 0;
        region = 0;
        description = string.Empty;
        for (int i = 0; i < tags.Count; i++)
        {
            string[] tagData = tags[i].TagValue.Split('.');
            switch (tagData[2])
            {
                case "GuildId":
                    // For example, "a.b.GuildId.abc.N.My.Clan.B.7.R.2" gives clanId "abc",
                    // clanName "My.Clan", badgeId 7 and region 2.
                    clanId = tagData[3];
                    bool readName = false;
                    bool readBadge = false;
                    bool readRegion = false;
                    // The scan starts at index 0, but segments before the first marker are
                    // ignored, because no read flag is set yet.
                    for (int j = 0; j < tagData.Length; j++)
                    {
                        if (tagData[j] == "N")
                        {
                            readName = true;
                            readBadge = readRegion = false;
                        }
                        else if (tagData[j] == "B" && j == Array.LastIndexOf(tagData, "B"))
                        {
                            readBadge = true;
                            readName = readRegion = false;
                        }
                        else if (tagData[j] == "R" && j == Array.LastIndexOf(tagData, "R"))
                        {
                            readRegion = true;
                            readName = readBadge = false;
                        }
                        else
                        {
                            if (readName)
                            {
                                if (clanName == string.Empty)
                                {
                                    clanName = tagData[j];
                                }
                                else
                                {
                                    // Names may contain dots, so consecutive segments are joined
                                    // back together with '.'.
                                    clanName = clanName + "." + tagData[j];
                                }
                            }
                            else if (readBadge)
                            {
                                // `int.Parse` throws on a non-numeric segment. If several segments
                                // follow a marker, the last one wins.
                                badgeId = int.Parse(tagData[j]);
                            }
                            else if (readRegion)
                            {
                                region = int.Parse(tagData[j]);
                            }
                        }
                    }
                    break;
                case "GuildDesc":
                    bool readDesc = false;
                    for (int j = 0; j < tagData.Length; j++)
                    {
                        // Every segment after "GuildDesc" is joined with '.' to rebuild a
                        // description that may contain dots.
                        if (tagData[j] == "GuildDesc")
                        {
                            readDesc = true;
                        }
                        else
                        {
                            if (readDesc)
                            {
                                if (description == string.Empty)
                                {
                                    description = tagData[j];
                                }
                                else
                                {
                                    description = description + "." + tagData[j];
                                }
                            }
                        }
                    }
                    break;
            }
        }
    }
}
