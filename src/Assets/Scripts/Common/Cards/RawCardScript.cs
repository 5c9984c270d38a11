/*
 * Holds the data for one card and the behaviour that reads it: stats, trait flags, art and sound
 * names, localization keys, ability lists and bot scoring values. Art and sounds load lazily from
 * asset bundles through the PlayerDataManager's bundle manager. Each lookup tries the card's own
 * bundle first, then every other linked bundle, and the result is cached on this instance. Battle
 * events arrive through OnCardPlayedWithTarget, UpdateWhileInPlay, UpdateTriggerOnce, OnTrigger,
 * TriggerEnchantment and OnMinionDeath, and all of them pass through TriggerAbilities.
 * TriggerAbilities checks this card's abilities and the enchantments attached to the runtime
 * CardScript, then resolves the matching AbilityLogic lists. Text comes from I2 Localization terms
 * keyed by uniqueId or by override ids, and referenceCard redirects the name and art to another
 * card.
 */
using System.Collections.Generic;
using System.Text;
using I2.Loc;
using UnityEngine;

/*
 * RawCardScript - Main script to represent cards in story mode and battle mode
 * Data is pulled from here, CardScript is used to present and track the card
*/

public class RawCardScript : ObtainableItem {

    public bool notInAlbum = false;

    public bool placeholderArt = true;
    public bool cantBeRandomlyCreated = false;
    /// <summary>
    /// Bundle searched first by every asset lookup below; the fallback search skips the link with
    /// this key, because that bundle was already tried.
    /// </summary>
    public string bundleName = "localbundle";

    //Assetbundle
    private AssetBundle loadedBundle = null;

    //Arts
    public string cardImageName;
    public Sprite cemeterySprite;

    //Text Info
    public string cardName;
    public string cardFullName;
    public int manaCost;
    public string cardDesc;
    public Keyword keyword;
    public Faction faction;
    public SpellType spellType;

    //Card Type
    public CardTypeOptions cardType;
    //Hero
    public int maxHealth;
    public int attack;
    public DelayedAsset summonAnimDelayed;
    public string summonAudioName;
    public string attackAudioName;
    public string deathAudioName;
    public int levelUnlock;
    /// <summary>
    /// NonSerialized, so Unity does not persist this flag with the asset, and it starts as false
    /// whenever the object is loaded.
    /// </summary>
    [System.NonSerialized]
    public bool isNew = false;

    //Spell
    public RawCardScript referenceCard = null;

    //If a full hero design is used
    public string fullHeroImageName;

    //Hero modifiers
    public int initialHandModifier;
    public int initialManaModifier;

    //Spell
    public GameObject targetedSpellAnim;
    public GameObject nonTargetedSpellAnim;

    //Story Mode - Chat
    public RawCardScript startingCardInHand = null;
    public bool starterHero = false;

    //Event Mode
    public string eventSpriteName;

    //Custom chat messages
    public bool specialBossMusic;

    /// <summary>
    /// When non-empty, replaces uniqueId in the Chat_Messages terms built by GetLocalizedChatMsg
    /// and GetLocalizedCustomIntroChatMsg, so several cards can share one set of chat lines.
    /// </summary>
    public string chatMessagesReferenceId;
    public string primarchReferenceId;

    public string forfeitChatMessage;

    /// <summary>
    /// When set, GetChatSound, GetSummonSound, GetAttackSound and GetDeathSound hand the whole
    /// request to this card and ignore this card's own sound names; if that card also has a
    /// reference, the call is passed on again.
    /// </summary>
    public RawCardScript chatAudioReferenceCard = null;

    /// <summary>
    /// Fallback used by GetChatSound when the sound for the requested message is missing or its
    /// clip failed to load.
    /// </summary>
    public string defaultChatSoundName;
    public string introChatSoundName;
    /// <summary>
    /// In GetChatSound, chat1 to chat6 serve Greet, Threat, WellPlayed, Common, Rare and Epic in
    /// that order.
    /// </summary>
    public string chat1SoundName;
    public string chat2SoundName;
    public string chat3SoundName;
    public string chat4SoundName;
    public string chat5SoundName;
    public string chat6SoundName;
    /// <summary>
    /// Used for ChatMessage.Concede.
    /// </summary>
    public string forfeitChatSoundName;
    public string mirrorChatSoundName;

    public List<CustomIntroChatData> customIntroChatData;

    /// <summary>
    /// Caches filled by the sprite getters. A null load result leaves the cache empty, so a missing
    /// sprite is searched for again on every access.
    /// </summary>
    private Sprite cardSpriteLoaded;
    private Sprite fullHeroSpriteLoaded;
    private Sprite eventHeroSpriteLoaded;

    // Card Properties

    public bool showRally {
        get {
            // hideRally overrides everything. Otherwise the manual flag shows Rally, and for
            // heroes only, so does owning a ThisCardPlayed ability.
            return !hideRally && (_showRally || (cardType == CardTypeOptions.Hero && HasRally()));
        }
    }

    public bool showBacklash {
        get {
            // No hide flag here; heroes show Backlash automatically when they own a ThisUnitDeath
            // ability.
            return _showBacklash || (cardType == CardTypeOptions.Hero && HasBacklash());
        }
    }

    public bool covert {
        get {
            // Trait getters of this shape AND the serialized underscore flag with IsUnit, so a
            // spell or hero-trait card with the flag ticked still reports false.
            return _covert && IsUnit();
        }
    }

    public bool coward {
        get {
            return _coward && IsUnit();
        }
    }

    public bool fast {
        get {
            // Restricted to minions, unlike most unit traits, so a hero with _fast set reports
            // false; flank follows the same rule.
            return _fast && cardType == CardTypeOptions.Minion;
        }
    }

    public bool sneak {
        get {
            return _sneak && IsUnit();
        }
    }

    public bool stealth {
        get {
            return _stealth && IsUnit();
        }
    }

    public bool syphon {
        get {
            return _syphon && IsUnit();
        }
    }

    public bool cantAttack {
        get {
            return _cantAttack && IsUnit();
        }
    }

    public bool tainted {
        get {
            return _tainted && IsUnit();
        }
    }

    public bool frontLine {
        get {
            return _frontLine && IsUnit();
        }
    }

    public bool unstoppable {
        get {
            return _unstoppable && IsUnit();
        }
    }

    public bool flying {
        get {
            return _flying && IsUnit();
        }
    }

    public bool growth {
        get {
            // Has no serialized flag; it is derived from owning a Growth ability, and only units
            // count.
            return HasAbilityType(AbilityTrigger.Growth) && IsUnit();
        }
    }

    public bool bloodThirst {
        get {
            return _bloodThirst && IsUnit();
        }
    }

    public bool dropPod {
        get {
            return _dropPod && IsUnit();
        }
    }

    public bool shield {
        get {
            return _shield && IsUnit();
        }
    }

    public bool unstunnable {
        get {
            return _unstunnable && IsUnit();
        }
    }

    public bool invulnerable {
        get {
            return _invulnerable && IsUnit();
        }
    }

    public bool corrupt {
        get {
            return _corrupt && IsUnit();
        }
    }

    public bool giantKiller {
        get {
            return _giantKiller && IsUnit();
        }
    }

    public int cleave {
        get {
            // Numeric traits read as 0 on non-units, and CountTraits treats any value above 0 as
            // having the trait.
            return IsUnit() ? _cleave : 0;
        }
    }

    public bool berzerk {
        get {
            return _berzerk && IsUnit();
        }
    }

    public int maintenance {
        get {
            return IsUnit() ? _maintenance : 0;
        }
    }

    public bool poisonous {
        get {
            return _poisonous && IsUnit();
        }
    }

    public int survivor {
        get {
            return IsUnit() ? _survivor : 0;
        }
    }

    public bool flank {
        get {
            return _flank && cardType == CardTypeOptions.Minion;
        }
    }

    public bool showRelentless {
        get {
            // Any unit with a Relentless ability shows the badge, whether hero or minion; the
            // manual flag shows it for any card type.
            return _showRelentless || (IsUnit() && HasRelentless());
        }
    }

    public bool showSacrifice {
        get {
            return _showSacrifice || (IsUnit() && HasSacrifice());
        }
    }

    public bool showReload {
        get {
            // The null check comes before needsLoading is read, so a card flagged hasActiveAbility
            // but without an activeAbility reports false instead of throwing.
            return hasActiveAbility && activeAbility != null && activeAbility.needsLoading;
        }
    }

    public bool castSpellAnim {
        get {
            // Constant false whatever the card data holds.
            return false;
        }
    }

    /// <summary>
    /// Raw serialized trait values. Callers should read them through the public getters above,
    /// which apply the card-type rules.
    /// </summary>
    public bool _showRally;
    public bool _showBacklash;
    public bool _covert;
    public bool _coward;
    public bool _fast;
    public bool _sneak;
    public bool _stealth;
    public bool _syphon;
    public bool _cantAttack;
    public bool _tainted;
    public bool _frontLine;
    public bool _unstoppable;
    public bool _flying;
    public bool _bloodThirst;
    public bool _dropPod;
    public bool _shield;
    public bool _unstunnable;
    public bool _invulnerable;
    public bool _corrupt;
    public bool _giantKiller;
    public int _cleave = 0;
    public bool _berzerk;
    public int _maintenance = 0;
    public bool _poisonous;
    public int _survivor = 0;
    public bool _flank;

    /// <summary>
    /// Display-only flags counted by CountShowTraits. They are set separately from the underscore
    /// trait values, and the trait getters never read them.
    /// </summary>
    public bool showFast;
    public bool showCovert;
    public bool showStealth;
    public bool showSneak;
    public bool showCoward;
    public bool showSyphon;
    public bool showCantAttack;
    public bool showTainted;
    public bool showFrontLine;
    public bool showUnstoppable;
    public bool showStun;
    public bool showJam;
    public bool showPoisoned;
    public bool showGrowth;
    public bool showBloodThirst;
    public bool showDropPod;
    public bool showShield;
    public bool showUnstunnable;
    public bool showBattleHonour;
    public bool showPerfection;
    public bool showRage;
    public bool showInvulnerable;
    public bool showCorrupt;
    public bool showMarkOfChaos;
    public bool showCleave;
    public bool showBerzerk;
    public bool showMaintenance;
    public bool showPoisonous;
    /// <summary>
    /// Suppresses showRally even when a ThisCardPlayed ability exists.
    /// </summary>
    public bool hideRally = false;
    public bool showSurvivor;
    /// <summary>
    /// Manual half of showRelentless; the other half is owning a Relentless ability.
    /// </summary>
    public bool _showRelentless;
    public bool showFlank;
    public bool _showSacrifice;
    public bool showSentenced;

    /// <summary>
    /// When non-empty, replaces uniqueId in the Card_Abilities terms used for the active ability's
    /// name and description.
    /// </summary>
    public string activeAbilityTextReferenceId;
    /// <summary>
    /// When non-empty, replaces uniqueId in the Card_Description term read by GetLocalizedCardDesc.
    /// </summary>
    public string cardDescriptionTextReferenceId;
    /// <summary>
    /// Only consulted when hasActiveAbility is true. GetLocalizedCombinedCardDesc and
    /// ResolveActiveAbility dereference it without a null check.
    /// </summary>
    public ActiveAbility activeAbility;

    public bool targeted;
    /// <summary>
    /// Copied into the AbilityData of every ability this card resolves, passive and active alike.
    /// </summary>
    public bool blockActionsWhileResolving;
    public string targetingText;
    public string targetingTextReferenceId;
    /// <summary>
    /// Required by IsValidTarget and GetValidTargets; when null, both log an error and reject every
    /// target.
    /// </summary>
    public TargetCriteria cardTargetCriteria;
    public bool whileInPlayAnim;
    public DamageType attackDamageType = DamageType.Attack;
    /// <summary>
    /// For heroes, GetLocalizedCombinedCardDesc appends the term Card_Description/Initiative/
    /// followed by this value's enum name.
    /// </summary>
    public Initiative initiative = Initiative.Medium;

    /// <summary>
    /// Scanned in list order by TriggerAbilities, so entries answering the same trigger resolve in
    /// the order they appear here.
    /// </summary>
    public List<CardAbility> cardAbilities;
    public bool hasActiveAbility;

    //BOT CODE
    public bool overrideDefaultValueInPlay;
    public float manualValueInPlay;
    public float extraScoreFromDamaging;
    public float extraScoreFromKilling;
    public float extraScoreFromHealing;
    public float extraScoreFromAttacking;
    public float extraScoreFromTargetingOnAttack;
    public float extraScoreFromJamming;

    public List<ScoringCriteria> cardTargetScoringCriteria;
    public List<ScoringCriteria> nonTargetScoringCriteria;

    public bool specialAttackScoringCriteria;
    public ScoringCriteria attackScoringCriteria;

    /// <summary>
    /// One SoundAsset per sound name, cached even when its clip failed to load, so a missing clip
    /// is searched for only once per name.
    /// </summary>
    private Dictionary<string, SoundAsset> soundsDictionary = new Dictionary<string, SoundAsset>();

    public bool emptyCard = true;

    #region AssetBundle

    /// <summary>
    /// Resolved on every access through the PlayerDataManager singleton. It is null until that
    /// singleton exists, and then every bundle lookup below returns null instead of throwing.
    /// </summary>
    public AssetBundleManager bundlesManager
    {
        get
        {
            if (PlayerDataManager.singletonManager != null)
            {
                return PlayerDataManager.singletonManager.bundlesManager;
            }

            return null;
        }
    }

    /// <summary>
    /// Refreshes loadedBundle on each call. When the manager is absent, the previous value stays,
    /// so a bundle fetched earlier remains usable.
    /// </summary>
    void FetchLoadedBundle()
    {
        if (bundlesManager != null)
        {
            loadedBundle = bundlesManager.GetLoadedBundle(bundleName);
        }
    }

    /// <summary>
    /// Tries the card's own bundle, then walks the other linked bundles in the collection's
    /// enumeration order and stops at the first hit. For example, with links localbundle, A and B
    /// and bundleName localbundle, a sprite missing locally is looked up in A and then B. Returns
    /// null when no bundle has it.
    /// </summary>
    private Sprite GetBundledImage(string imageName)
    {
        Sprite sprite = null;

        if (loadedBundle == null)
        {
            CustomDebug.LogWarning("Rawcardscript loaded bundle is null");
        }
        else
        {
            sprite = loadedBundle.LoadAsset<Sprite>(imageName);
        }

        if (sprite == null && bundlesManager != null && bundlesManager.assetBundleLinks != null)
        {
            foreach (KeyValuePair<string, AssetBundle> item in bundlesManager.assetBundleLinks)
            {
                // This bundle was already searched above, so it is skipped here.
                if (item.Key == bundleName)
                {
                    continue;
                }

                if (item.Value != null)
                {
                    sprite = item.Value.LoadAsset<Sprite>(imageName);
                }

                if (sprite != null)
                {
                    break;
                }
            }
        }

        return sprite;
    }

    /// <summary>
    /// Same two-stage search as GetBundledImage, for AudioClip assets.
    /// </summary>
    private AudioClip GetBundledSound(string soundName)
    {
        AudioClip clip = null;

        if (loadedBundle == null)
        {
            CustomDebug.LogWarning("Rawcardscript loaded bundle is null");
        }
        else
        {
            clip = loadedBundle.LoadAsset<AudioClip>(soundName);
        }

        if (clip == null && bundlesManager != null && bundlesManager.assetBundleLinks != null)
        {
            CustomDebug.Log("Sound not loaded from local bundle");
            foreach (KeyValuePair<string, AssetBundle> item in bundlesManager.assetBundleLinks)
            {
                if (item.Key == bundleName)
                {
                    continue;
                }

                if (item.Value != null)
                {
                    clip = item.Value.LoadAsset<AudioClip>(soundName);
                }

                if (clip != null)
                {
                    break;
                }
            }
        }
        return clip;
    }

    /// <summary>
    /// An empty own name passes the first check only when referenceCard supplies one. Whenever
    /// referenceCard is set, its image name is the one loaded, even if this card has its own.
    /// </summary>
    public Sprite cardSprite
    {
        get
        {
            if (string.IsNullOrEmpty(cardImageName))
            {
                if (referenceCard == null || string.IsNullOrEmpty(referenceCard.cardImageName))
                {
                    CustomDebug.LogWarning("No cardImage for " + cardImageName);
                    return null;
                }
            }

            // The cached sprite is returned before any bundle work, so later calls cost nothing
            // once a load has succeeded.
            if (cardSpriteLoaded != null)
            {
                return cardSpriteLoaded;
            }

            // GetBundledImage reads loadedBundle, so it has to be fetched first; when no bundle is
            // available, this getter returns null without trying the fallback links.
            FetchLoadedBundle();
            if (loadedBundle == null)
            {
                CustomDebug.LogError("Failed to load AssetBundle!");
                return null;
            }

            cardSpriteLoaded = referenceCard != null ? GetBundledImage(referenceCard.cardImageName) : GetBundledImage(cardImageName);
            return cardSpriteLoaded;
        }
    }

    /// <summary>
    /// Same lookup rules as cardSprite, applied to the full hero art and its own cache.
    /// </summary>
    public Sprite fullHeroSprite
    {
        get
        {
            if (string.IsNullOrEmpty(fullHeroImageName))
            {
                if (referenceCard == null || string.IsNullOrEmpty(referenceCard.fullHeroImageName))
                {
                    CustomDebug.LogWarning("No fullHeroImageName for " + fullHeroImageName);
                    return null;
                }
            }

            if (fullHeroSpriteLoaded != null)
            {
                return fullHeroSpriteLoaded;
            }

            FetchLoadedBundle();
            if (loadedBundle == null)
            {
                CustomDebug.Log("Failed to load AssetBundle!");
                return null;
            }

            fullHeroSpriteLoaded = referenceCard != null ? GetBundledImage(referenceCard.fullHeroImageName) : GetBundledImage(fullHeroImageName);
            return fullHeroSpriteLoaded;
        }
    }

    /// <summary>
    /// Unlike the other two sprites, a reference card wins only when it actually has an event
    /// sprite name; otherwise this card's own name is used.
    /// </summary>
    public Sprite eventHeroSprite
    {
        get
        {
            if (string.IsNullOrEmpty(eventSpriteName))
            {
                if (referenceCard == null || string.IsNullOrEmpty(referenceCard.eventSpriteName))
                {
                    CustomDebug.LogWarning("No eventSpriteName for " + eventSpriteName);
                    return null;
                }
            }

            if (eventHeroSpriteLoaded != null)
            {
                return eventHeroSpriteLoaded;
            }

            FetchLoadedBundle();
            if (loadedBundle == null)
            {
                CustomDebug.Log("Failed to load AssetBundle!");
                return null;
            }

            eventHeroSpriteLoaded = referenceCard != null && !string.IsNullOrEmpty(referenceCard.eventSpriteName) ? GetBundledImage(referenceCard.eventSpriteName) : GetBundledImage(eventSpriteName);
            return eventHeroSpriteLoaded;
        }
    }

    #endregion

    /// <summary>
    /// Returns null for an empty name, and also when no bundle can be fetched, in which case
    /// nothing is cached. Otherwise it builds a SoundAsset at volume 1, stores it under the name
    /// even if the clip is null, and returns the stored entry.
    /// </summary>
    public SoundAsset GetSoundAsset(string sound)
    {
        if (string.IsNullOrEmpty(sound))
        {
            return null;
        }

        if (soundsDictionary.ContainsKey(sound))
        {
            return soundsDictionary[sound];
        }

        FetchLoadedBundle();
        if (loadedBundle == null)
        {
            CustomDebug.Log("Failed to load AssetBundle!");
            return null;
        }

        SoundAsset soundAsset = new SoundAsset();
        soundAsset.clip = GetBundledSound(sound);
        soundAsset.volume = 1f;

        soundsDictionary.Add(sound, soundAsset);
        return soundsDictionary[sound];
    }

    /// <summary>
    /// Called for each listening card, with thisCard as the listener. For the card just played it
    /// fires ThisCardPlayed then Perfection, unless the card needs a target and none was given. For
    /// any other card it fires OtherCardPlayed then OtherCardPerfection. WhileInPlay fires in every
    /// case, even after the missing-target warning.
    /// </summary>
    public virtual void OnCardPlayedWithTarget(BattleManager manager, CardScript thisCard, CardScript cardPlayed, CardScript targetCard)
    {
        if (thisCard == cardPlayed)
        {
            if (targeted && targetCard == null)
            {
                CustomDebug.LogWarning("OnCardPlayedWith null Target " + cardPlayed.cardName);
            }
            else
            {
                TriggerAbilities(AbilityTrigger.ThisCardPlayed, manager, thisCard, cardPlayed, targetCard, new DamageInfo());
                TriggerAbilities(AbilityTrigger.Perfection, manager, thisCard, cardPlayed, targetCard, new DamageInfo());
            }
        }
        if (thisCard != cardPlayed)
        {
            TriggerAbilities(AbilityTrigger.OtherCardPlayed, manager, thisCard, cardPlayed, targetCard, new DamageInfo());
            TriggerAbilities(AbilityTrigger.OtherCardPerfection, manager, thisCard, cardPlayed, targetCard, new DamageInfo());
        }
        // WhileInPlay is re-evaluated after every card play, whoever played it.
        TriggerAbilities(AbilityTrigger.WhileInPlay, manager, thisCard, cardPlayed, targetCard, new DamageInfo());
    }

    /// <summary>
    /// Fires WhileInPlay, then WhileInPlayVariable. A failing WhileInPlayVariable ability removes
    /// this card's extrinsic effects in TriggerAbilities, so this pass both applies and withdraws
    /// the variable effects.
    /// </summary>
    public void UpdateWhileInPlay(BattleManager manager, CardScript thisCard, CardScript actingCard)
    {
        TriggerAbilities(AbilityTrigger.WhileInPlay, manager, thisCard, actingCard, null, new DamageInfo());
        TriggerAbilities(AbilityTrigger.WhileInPlayVariable, manager, thisCard, actingCard, null, new DamageInfo());
    }

    /// <summary>
    /// Returns true when at least one TriggerOnceIfBoardCriteria ability, or an enchantment
    /// answering that trigger, fired during this check.
    /// </summary>
    public bool UpdateTriggerOnce(BattleManager manager, CardScript thisCard)
    {
        return TriggerAbilities(AbilityTrigger.TriggerOnceIfBoardCriteria, manager, thisCard, null, null, new DamageInfo());
    }

    /// <summary>
    /// A jammed card skips its own abilities unless isEnchantment is true. Enchantments attached to
    /// thisCard are checked whether or not it is jammed, and only the first ability of each
    /// enchantment is considered. Returns true if anything fired.
    /// </summary>
    private bool TriggerAbilities(AbilityTrigger trigger, BattleManager manager, CardScript thisCard, CardScript cardPlayed, CardScript targetCard, DamageInfo damageInfo, bool isEnchantment = false)
    {
        bool levelTwoTriggered = false;
        if (!thisCard.jammed || isEnchantment)
        {
            if (cardAbilities != null && cardAbilities.Count > 0)
            {
                for (int j = 0; j < cardAbilities.Count; j++)
                {
                    if (cardAbilities[j].CanTriggerAbility(trigger, manager, thisCard, cardPlayed, targetCard))
                    {
                        TriggerAbility(cardAbilities[j], manager, thisCard, cardPlayed, targetCard, damageInfo);
                        levelTwoTriggered = true;
                    }
                    else if (trigger == AbilityTrigger.WhileInPlayVariable && cardAbilities[j].trigger == AbilityTrigger.WhileInPlayVariable)
                    {
                        // Runs once for each failing WhileInPlayVariable entry, so two failing
                        // entries remove effects twice.
                        RemoveWhileInPlayVariableEffect(manager, thisCard);
                    }
                }
            }
        }
        if (thisCard.activeEnchantments != null && thisCard.activeEnchantments.Count > 0)
        {
            for (int i = 0; i < thisCard.activeEnchantments.Count; i++)
            {
                // The Count check guards the [0] index; an enchantment with no abilities is
                // skipped.
                if (thisCard.activeEnchantments[i].cardAbilities != null && thisCard.activeEnchantments[i].cardAbilities.Count > 0 && thisCard.activeEnchantments[i].cardAbilities[0].CanTriggerAbility(trigger, manager, thisCard, cardPlayed, targetCard))
                {
                    TriggerAbility(thisCard.activeEnchantments[i].cardAbilities[0], manager, thisCard, cardPlayed, targetCard, damageInfo);
                    levelTwoTriggered = true;
                }
            }
        }

        return levelTwoTriggered;
    }

    /// <summary>
    /// Builds the AbilityData with the ability's priority cast to int and marks whether the ability
    /// is while-in-play or variable. It optionally plays an animation, then runs the ability's
    /// logic list, one random entry or all of them.
    /// </summary>
    private void TriggerAbility(CardAbility ability, BattleManager manager, CardScript thisCard, CardScript cardPlayed, CardScript targetCard, DamageInfo damageInfo)
    {
        AbilityData abilityData = new AbilityData(thisCard, cardPlayed, targetCard, manager.IsPlayerTurn(), (int)ability.priority);
        abilityData.blockPlayerActions = blockActionsWhileResolving;
        if (ability.trigger == AbilityTrigger.WhileInPlay)
        {
            abilityData.whileInPlay = true;
        }
        if (ability.trigger == AbilityTrigger.WhileInPlayVariable)
        {
            abilityData.whileInPlayVariable = true;
        }
        abilityData.damageInfo = damageInfo;
        if (ability.playIcon)
        {
            // Custom triggers play the active-ability animation, except for WhileInPlay ones,
            // which run silently. Standard triggers play their own trigger icon.
            if (SupportMethods.IsCustomAbility(ability.trigger))
            {
                if (ability.trigger != AbilityTrigger.WhileInPlay)
                {
                    manager.PlayActiveAbilityAnim(thisCard, true, (int)ability.priority);
                }
            }
            else
            {
                manager.PlayIconAnim(thisCard, true, ability.trigger, (int)ability.priority);
            }
        }
        ResolveAbilities(ability.abilityLogic, manager, abilityData, ability.randomAbilityChoice);
    }

    /// <summary>
    /// The argument 1 is passed unchanged to the battle manager.
    /// </summary>
    private void RemoveWhileInPlayVariableEffect(BattleManager manager, CardScript thisCard)
    {
        manager.RemoveExtrinsicEffectsFrom(thisCard, 1);
    }

    /// <summary>
    /// The two overloads differ only in whether the caller supplies the DamageInfo or a fresh one
    /// is created.
    /// </summary>
    public void OnTrigger(AbilityTrigger trigger, BattleManager manager, CardScript thisCard, CardScript actingCard, CardScript targetCard, DamageInfo damageInfo)
    {
        TriggerAbilities(trigger, manager, thisCard, actingCard, targetCard, damageInfo);
    }

    public void OnTrigger(AbilityTrigger trigger, BattleManager manager, CardScript thisCard, CardScript actingCard, CardScript targetCard = null)
    {
        TriggerAbilities(trigger, manager, thisCard, actingCard, targetCard, new DamageInfo());
    }

    /// <summary>
    /// Uses actingCard as both listener and played card, and passes isEnchantment so a jammed
    /// actingCard still resolves. The abilities come from this object's cardAbilities plus
    /// actingCard's attached enchantments.
    /// </summary>
    public void TriggerEnchantment(BattleManager manager, CardScript actingCard, CardScript targetCard = null)
    {
        TriggerAbilities(AbilityTrigger.ThisCardPlayed, manager, actingCard, actingCard, targetCard, new DamageInfo(), true);
    }

    /// <summary>
    /// Fires ThisUnitDeath or OtherUnitDeath, with deadCard in the target slot. Poison and ability
    /// deaths then fire a second, specific trigger; other death types fire only the first.
    /// </summary>
    public void OnMinionDeath(BattleManager manager, CardScript thisCard, CardScript actingCard, CardScript deadCard, UnitDeathType deathType)
    {
        if (thisCard == deadCard)
        {
            OnTrigger(AbilityTrigger.ThisUnitDeath, manager, thisCard, actingCard, deadCard);
        }
        else
        {
            OnTrigger(AbilityTrigger.OtherUnitDeath, manager, thisCard, actingCard, deadCard);
        }

        switch (deathType)
        {
            case UnitDeathType.poison:
                {
                    OnTrigger(AbilityTrigger.UnitDeathByPoison, manager, thisCard, actingCard, deadCard);
                    break;
                }
            case UnitDeathType.ability:
                {
                    OnTrigger(AbilityTrigger.UnitDeathByAbility, manager, thisCard, actingCard, deadCard);
                    break;
                }
        }
    }

    /// <summary>
    /// Runs every entry of activeAbility.activeAbilityLogic in order at fixed priority 1, with no
    /// random choice. activeAbility must be non-null. The animation call here happens only when
    /// playAnim is false.
    /// </summary>
    public void ResolveActiveAbility(BattleManager manager, CardScript thisCard, CardScript cardPlayed, CardScript targetCard)
    {
        if (!activeAbility.playAnim)
        {
            manager.PlayActiveAbilityAnim(thisCard, true, 1);
        }
        AbilityData abilityData = new AbilityData();
        abilityData.thisCard = thisCard;
        abilityData.actingCard = cardPlayed;
        abilityData.targetCard = targetCard;
        abilityData.isPlayerTurn = manager.IsPlayerTurn();
        abilityData.priority = 1;
        abilityData.blockPlayerActions = blockActionsWhileResolving;
        ResolveAbilities(activeAbility.activeAbilityLogic, manager, abilityData);
    }

    /// <summary>
    /// When random choice is on and there are two or more entries, exactly one entry is played,
    /// picked by the battle manager's random source. With one entry or random choice off, every
    /// entry plays in list order.
    /// </summary>
    private void ResolveAbilities(List<AbilityLogic> standardAbilities, BattleManager manager, AbilityData abilityData, bool randomAbilityResolved = false)
    {
        if (randomAbilityResolved && standardAbilities.Count > 1)
        {
            var randomIndex = manager.GetRandomInt(0, standardAbilities.Count);
            standardAbilities[randomIndex].PlayAbility(manager, abilityData);
        }
        else
        {
            for (int i = 0; i < standardAbilities.Count; i++)
            {
                standardAbilities[i].PlayAbility(manager, abilityData);
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any entry can play; an empty list gives false.
    /// </summary>
    private bool CanPlayAbilities(List<AbilityLogic> standardAbilities, BattleManager manager, AbilityData abilityData)
    {
        for (int i = 0; i < standardAbilities.Count; i++)
        {
            if (standardAbilities[i].CanPlayAbility(manager, abilityData))
            {
                return true;
            }
        }
        return false;
    }

    #region Localized strings

    /// <summary>
    /// Turns a missing translation into string.Empty, so callers never get null.
    /// </summary>
    public string GetLocalizedCardName()
    {
        string localisedCardName = LocalizationManager.GetTranslation(GetCardNameTerm());

        return string.IsNullOrEmpty(localisedCardName) ? string.Empty : localisedCardName;
    }

    /// <summary>
    /// A reference card's uniqueId wins, so a card whose reference has the id X uses the term
    /// Card_Name/X.
    /// </summary>
    public string GetCardNameTerm()
    {
        if (referenceCard != null)
        {
            return "Card_Name/" + referenceCard.uniqueId;
        }
        return "Card_Name/" + uniqueId;
    }

    /// <summary>
    /// Tries the Card_FullName term first and falls back to the short localized name when that
    /// translation is empty or null.
    /// </summary>
    public string GetLocalizedCardNameFull()
    {
        //set id
        string setId = referenceCard != null ? referenceCard.uniqueId : uniqueId;

        //get translated term first
        string translatedName = LocalizationManager.GetTranslation("Card_FullName/" + setId);

        return string.IsNullOrEmpty(translatedName) ? GetLocalizedCardName() : translatedName;
    }

    /// <summary>
    /// Unlike the name terms, referenceCard is not consulted; only cardDescriptionTextReferenceId
    /// can replace uniqueId. The translation is then passed through
    /// SupportMethods.ModifyLocalization.
    /// </summary>
    public string GetLocalizedCardDesc()
    {
        return SupportMethods.ModifyLocalization(LocalizationManager.GetTranslation("Card_Description/" + (string.IsNullOrEmpty(cardDescriptionTextReferenceId) ? uniqueId : cardDescriptionTextReferenceId)));
    }

    /// <summary>
    /// Always keyed by this card's own uniqueId, with no override id and no post-processing.
    /// </summary>
    public string GetLocalizedFlavourText()
    {
        return LocalizationManager.GetTranslation("Card_Flavour/" + uniqueId);
    }

    public string GetLocalizedAbilityName()
    {
        return SupportMethods.ModifyLocalization(LocalizationManager.GetTranslation("Card_Abilities/Ability_Name_" + (string.IsNullOrEmpty(activeAbilityTextReferenceId) ? uniqueId : activeAbilityTextReferenceId)));
    }

    /// <summary>
    /// The suffix is appended directly after the id, so a suffix of _2 reads the term
    /// Card_Abilities/&lt;id&gt;_2.
    /// </summary>
    public string GetLocalizedAbilityDesc(string suffix = "")
    {
        return SupportMethods.ModifyLocalization(LocalizationManager.GetTranslation("Card_Abilities/" + (string.IsNullOrEmpty(activeAbilityTextReferenceId) ? uniqueId : activeAbilityTextReferenceId) + suffix));
    }

    public string GetLocalizedTargetted()
    {
        return SupportMethods.ModifyLocalization(LocalizationManager.GetTranslation("Card_Targeted/" + (string.IsNullOrEmpty(targetingTextReferenceId) ? uniqueId : targetingTextReferenceId)));
    }

    /// <summary>
    /// Joins the description, a line break when the description is non-empty, then the active
    /// ability line and, for heroes, the initiative line. For example, an ability costing 3 mana is
    /// prefixed with the sprite tag for Mana3. Each added line ends with a newline.
    /// </summary>
    public string GetLocalizedCombinedCardDesc()
    {
        StringBuilder sb = new StringBuilder(GetLocalizedCardDesc());
        if (sb.Length > 0)
        {
            sb.AppendLine();
        }
        if (hasActiveAbility)
        {
            sb.AppendLine(" <sprite name=Mana" + activeAbility.manaCost + ">" + GetLocalizedAbilityDesc(string.Empty));
        }
        if (cardType == CardTypeOptions.Hero)
        {
            sb.AppendLine(LocalizationManager.GetTranslation("Card_Description/Initiative/" + initiative));
        }

        return sb.ToString();
    }

    /// <summary>
    /// The message enum is written as its integer value, so a value of 2 reads the term
    /// Chat_Messages/&lt;id&gt;-Chat2.
    /// </summary>
    public string GetLocalizedChatMsg(ChatMessage msgIndex)
    {
        return LocalizationManager.GetTranslation("Chat_Messages/" + (string.IsNullOrEmpty(chatMessagesReferenceId) ? uniqueId : chatMessagesReferenceId) + "-Chat" + (int)msgIndex);
    }

    /// <summary>
    /// Adds -&lt;opponent uniqueId&gt; to the chat term, so opponentWarlord must be non-null.
    /// </summary>
    public string GetLocalizedCustomIntroChatMsg(ChatMessage msgIndex, RawCardScript opponentWarlord)
    {
        return LocalizationManager.GetTranslation("Chat_Messages/" + (string.IsNullOrEmpty(chatMessagesReferenceId) ? uniqueId : chatMessagesReferenceId) + "-Chat" + (int)msgIndex + "-" + opponentWarlord.uniqueId);
    }

    #endregion

    #region Sound

    /// <summary>
    /// Picks the sound name for the message, then falls back to defaultChatSoundName when the
    /// chosen asset is null or has no clip. Message types without a mapping log a warning and go
    /// straight to the fallback.
    /// </summary>
    public SoundAsset GetChatSound(ChatMessage chatMsgIndex)
    {
        if (chatAudioReferenceCard != null)
        {
            return chatAudioReferenceCard.GetChatSound(chatMsgIndex);
        }

        SoundAsset soundAsset = new SoundAsset();
        switch (chatMsgIndex)
        {
            case ChatMessage.MirrorMatch:
                {
                    soundAsset = GetSoundAsset(mirrorChatSoundName);
                    break;
                }
            case ChatMessage.Intro:
                {
                    soundAsset = GetSoundAsset(introChatSoundName);
                    break;
                }
            case ChatMessage.Concede:
                {
                    soundAsset = GetSoundAsset(forfeitChatSoundName);
                    break;
                }
            case ChatMessage.Greet:
                {
                    soundAsset = GetSoundAsset(chat1SoundName);
                    break;
                }
            case ChatMessage.Threat:
                {
                    soundAsset = GetSoundAsset(chat2SoundName);
                    break;
                }
            case ChatMessage.WellPlayed:
                {
                    soundAsset = GetSoundAsset(chat3SoundName);
                    break;
                }
            case ChatMessage.Common:
                {
                    soundAsset = GetSoundAsset(chat4SoundName);
                    break;
                }
            case ChatMessage.Rare:
                {
                    soundAsset = GetSoundAsset(chat5SoundName);
                    break;
                }
            case ChatMessage.Epic:
                {
                    soundAsset = GetSoundAsset(chat6SoundName);
                    break;
                }
            default:
                {
                    CustomDebug.LogWarning("No chat sound defined for chatMsgIndex " + chatMsgIndex);
                    break;
                }
        }
        return soundAsset != null && soundAsset.clip != null ? soundAsset : GetSoundAsset(defaultChatSoundName);
    }

    /// <summary>
    /// Summon, attack and death sounds follow the same delegation to chatAudioReferenceCard as chat
    /// sounds, with no default fallback.
    /// </summary>
    public SoundAsset GetSummonSound()
    {
        if (chatAudioReferenceCard != null)
        {
            return chatAudioReferenceCard.GetSummonSound();
        }
        return GetSoundAsset(summonAudioName);
    }

    public SoundAsset GetAttackSound()
    {
        if (chatAudioReferenceCard != null)
        {
            return chatAudioReferenceCard.GetAttackSound();
        }
        return GetSoundAsset(attackAudioName);
    }

    public SoundAsset GetDeathSound()
    {
        if (chatAudioReferenceCard != null)
        {
            return chatAudioReferenceCard.GetDeathSound();
        }
        return GetSoundAsset(deathAudioName);
    }

    #endregion

    #region Targeting

    /// <summary>
    /// targetCard must be non-null. Covert and stealth block only targets on the other side, so a
    /// card may still target its own covert or stealthed units. The remaining filtering is done by
    /// the criteria.
    /// </summary>
    public virtual bool IsValidTarget(CardScript thisCard, CardScript targetCard)
    {
        if (cardTargetCriteria == null)
        {
            CustomDebug.LogError("No target criteria defined");
            return false;
        }

        if (!targetCard.IsInPlay())
        {
            return false;
        }

        if (targetCard.currentCovert && thisCard.isPlayer != targetCard.isPlayer)
        {
            return false;
        }

        if (targetCard.stealth && thisCard.isPlayer != targetCard.isPlayer)
        {
            return false;
        }

        return FilterMethods.CheckIfMeetsCriteria(thisCard, targetCard, targetCard, cardTargetCriteria);
    }

    /// <summary>
    /// Checks the runtime card's hasActiveAbility together with this object's activeAbility, then
    /// applies the same covert, stealth and in-play filters as IsValidTarget. The last check uses
    /// the active ability's own targetCriteria.
    /// </summary>
    public virtual bool IsValidActiveAbilityTarget(CardScript thisCard, CardScript targetCard)
    {
        if (!(thisCard.hasActiveAbility && activeAbility != null))
        {
            if (targetCard == null)
            {
                CustomDebug.LogError("No active ability or target criteria defined for " + thisCard.cardName + ", hasActiveAbility = " + hasActiveAbility +
                    ", activeAbilities = null: " + (activeAbility == null));
            }
            else
            {
                CustomDebug.LogError("No active ability or target criteria defined for " + thisCard.cardName + ", hasActiveAbility = " + hasActiveAbility +
                    ", activeAbilities = null: " + (activeAbility == null) + "; cardType " + thisCard.cardType + "; target " + targetCard.cardName);
            }
            return false;
        }

        if (targetCard == null)
        {
            CustomDebug.LogError("No active ability or target criteria defined for " + thisCard.cardName + ", hasActiveAbility = " + hasActiveAbility +
                ", activeAbilities = null: " + (activeAbility == null));
            return false;
        }

        if (targetCard.currentCovert && thisCard.isPlayer != targetCard.isPlayer)
        {
            return false;
        }

        if (targetCard.stealth && thisCard.isPlayer != targetCard.isPlayer)
        {
            return false;
        }

        if (!targetCard.IsInPlay())
        {
            return false;
        }

        return FilterMethods.CheckIfMeetsCriteria(thisCard, targetCard, targetCard, activeAbility.targetCriteria);
    }

    public bool IsTargetedCard()
    {
        return targeted;
    }

    /// <summary>
    /// Returns null when no criteria are defined, otherwise a list that may be empty. Each card in
    /// play is tested through IsValidTarget, so covert and stealth rules apply.
    /// </summary>
    public List<CardScript> GetValidTargets(BattleManager manager, CardScript thisCard)
    {
        if (cardTargetCriteria == null)
        {
            CustomDebug.LogError("No target criteria defined");
            return null;
        }

        List<CardScript> validTargets = new List<CardScript>();
        List<CardScript> cardsInPlay = manager.GetAllCardsInPlay(false);
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            if (IsValidTarget(thisCard, cardsInPlay[i]))
            {
                validTargets.Add(cardsInPlay[i]);
            }
        }

        return validTargets;
    }

    /// <summary>
    /// Unlike GetValidTargets, no covert, stealth or in-play filtering is done here; each candidate
    /// is tested only against the given criteria, with targetCard passed as the fixed reference.
    /// </summary>
    List<CardScript> GetTargetsMeetingCriteria(BattleManager manager, CardScript thisCard, CardScript targetCard, TargetCriteria criteria)
    {
        List<CardScript> validTargets = new List<CardScript>();
        List<CardScript> cardsInPlay = manager.GetAllCardsInPlay(false);
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            if (FilterMethods.CheckIfMeetsCriteria(thisCard, cardsInPlay[i], targetCard, criteria))
            {
                validTargets.Add(cardsInPlay[i]);
            }
        }

        return validTargets;
    }

    #endregion

    /// <summary>
    /// Reads the getters rather than the raw flags, so card-type rules apply. Unstoppable and
    /// flying together count once: a unit with _flying, _unstoppable and _cleave 2 scores 2.
    /// </summary>
    public int CountTraits()
    {
        int count = 0;
        if (fast)
        {
            count++;
        }
        if (stealth)
        {
            count++;
        }
        if (sneak)
        {
            count++;
        }
        if (coward)
        {
            count++;
        }
        if (syphon)
        {
            count++;
        }
        if (covert)
        {
            count++;
        }
        if (cantAttack)
        {
            count++;
        }
        if (tainted)
        {
            count++;
        }
        if (frontLine)
        {
            count++;
        }
        if (unstoppable || flying)
        {
            count++;
        }
        if (growth)
        {
            count++;
        }
        if (bloodThirst)
        {
            count++;
        }
        if (dropPod)
        {
            count++;
        }
        if (shield)
        {
            count++;
        }
        if (unstunnable)
        {
            count++;
        }
        if (invulnerable)
        {
            count++;
        }
        if (corrupt)
        {
            count++;
        }
        if (giantKiller)
        {
            count++;
        }
        if (cleave > 0)
        {
            count++;
        }
        if (berzerk)
        {
            count++;
        }
        if (maintenance > 0)
        {
            count++;
        }
        if (poisonous)
        {
            count++;
        }
        if (survivor > 0)
        {
            count++;
        }
        if (flank)
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Counts the display flags plus badges derived from abilities. Backlash, Battle Honour,
    /// Perfection, Rage and Relentless are counted when the matching ability exists, whatever the
    /// card type. Perfection counts once even when both Perfection triggers are present.
    /// </summary>
    public int CountShowTraits()
    {
        int count = 0;
        if (showFast)
        {
            count++;
        }
        if (showStealth)
        {
            count++;
        }
        if (showSneak)
        {
            count++;
        }
        if (showCoward)
        {
            count++;
        }
        if (showSyphon)
        {
            count++;
        }
        if (showCovert)
        {
            count++;
        }
        if (showCantAttack)
        {
            count++;
        }
        if (showTainted)
        {
            count++;
        }
        if (showFrontLine)
        {
            count++;
        }
        if (showUnstoppable)
        {
            count++;
        }
        if (showBacklash || HasBacklash())
        {
            count++;
        }
        if (showJam)
        {
            count++;
        }
        if (showStun)
        {
            count++;
        }
        // showRally already includes the hero-with-Rally case, so the extra test changes nothing
        // unless hideRally is set; then a hero with a ThisCardPlayed ability is still counted.
        if (showRally || (cardType == CardTypeOptions.Hero && HasRally()))
        {
            count++;
        }
        if (showPoisoned)
        {
            count++;
        }
        if (showGrowth)
        {
            count++;
        }
        if (showBloodThirst)
        {
            count++;
        }
        if (showDropPod)
        {
            count++;
        }
        if (showShield)
        {
            count++;
        }
        if (showUnstunnable)
        {
            count++;
        }
        if (showBattleHonour || HasBattleHonour())
        {
            count++;
        }
        if (showPerfection || HasPerfection() || HasPerfectionOthers())
        {
            count++;
        }
        if (showRage || HasRage())
        {
            count++;
        }
        if (showInvulnerable)
        {
            count++;
        }
        if (showCorrupt)
        {
            count++;
        }
        if (showMarkOfChaos)
        {
            count++;
        }
        if (showCleave)
        {
            count++;
        }
        if (showBerzerk)
        {
            count++;
        }
        if (showMaintenance)
        {
            count++;
        }
        if (showPoisonous)
        {
            count++;
        }
        if (showSurvivor)
        {
            count++;
        }
        if (showRelentless || HasRelentless())
        {
            count++;
        }
        if (showFlank)
        {
            count++;
        }
        if (showSacrifice)
        {
            count++;
        }
        if (showSentenced)
        {
            count++;
        }

        return count;
    }

    public bool IsHeroSkill()
    {
        return cardType == CardTypeOptions.HeroTrait;
    }

    /// <summary>
    /// Heroes and minions are units; every other card type, including hero traits, is not.
    /// </summary>
    public bool IsUnit()
    {
        return cardType == CardTypeOptions.Hero || cardType == CardTypeOptions.Minion;
    }

    /// <summary>
    /// Each badge check below maps to one ability trigger: Rally to ThisCardPlayed, Backlash to
    /// ThisUnitDeath, and so on.
    /// </summary>
    public bool HasRally()
    {
        return HasAbilityType(AbilityTrigger.ThisCardPlayed);
    }

    public bool HasBacklash()
    {
        return HasAbilityType(AbilityTrigger.ThisUnitDeath);
    }

    public bool HasBattleHonour()
    {
        return HasAbilityType(AbilityTrigger.BattleHonour);
    }

    public bool HasPerfection()
    {
        return HasAbilityType(AbilityTrigger.Perfection);
    }

    public bool HasRage()
    {
        return HasAbilityType(AbilityTrigger.Rage);
    }

    public bool HasRelentless()
    {
        return HasAbilityType(AbilityTrigger.Relentless);
    }

    public bool HasSacrifice()
    {
        return HasAbilityType(AbilityTrigger.Sacrifice);
    }

    public bool HasPerfectionOthers()
    {
        return HasAbilityType(AbilityTrigger.OtherCardPerfection);
    }

    /// <summary>
    /// True when any ability's trigger counts as custom by SupportMethods.IsCustomAbility; this
    /// method expects cardAbilities to be non-null.
    /// </summary>
    public bool HasCustomAbility()
    {
        for (int i = 0; i < cardAbilities.Count; i++)
        {
            if (SupportMethods.IsCustomAbility(cardAbilities[i].trigger))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasTriggerOnceAbility()
    {
        for (int i = 0; i < cardAbilities.Count; i++)
        {
            if (cardAbilities[i].trigger == AbilityTrigger.TriggerOnceIfBoardCriteria)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null or empty ability list gives false; otherwise the first ability with the given trigger
    /// ends the scan.
    /// </summary>
    public bool HasAbilityType(AbilityTrigger trigger)
    {
        if (cardAbilities != null && cardAbilities.Count > 0)
        {
            for (int i = 0; i < cardAbilities.Count; i++)
            {
                if (cardAbilities[i].trigger == trigger)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// DontSaveInEditor keeps the editor from saving this object whenever it is enabled.
    /// </summary>
    private void OnEnable()
    {
        hideFlags = HideFlags.DontSaveInEditor;
    }

}
