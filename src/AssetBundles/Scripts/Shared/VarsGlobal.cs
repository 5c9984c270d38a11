using UnityEngine;

public class VarsGlobal : ScriptableObject
{
    public int deckSize = 30;
    public float waitForHumanBeforeAI;
    public float tipDuration = 2.5f;
    public float cardTextBumpTime;
    public float cardTextBumpSize;
    public float introStageStepTime = .4f;
    public float timeToMergeHero = 1f;
    public float timeToShowHero = .5f;
    public float timeToDisplayEnemySkills = 3f;
    public float mulliganTimeLimit = 15;
    public int maxSecToReconnect = 30;

    //Colliders hand
    public Vector2 inHandColliderTotalSize;
    public Vector2 inHandColliderTotalCenter;
    //Colliders in play
    public Vector2 inPlayColliderCenter;
    public Vector2 inPlayColliderSize;
    //Colliders enemy
    public Vector2 enemyColliderTotalCenter;
    public Vector2 enemyColliderTotalSize;
    //colliders mulligan
    public Vector2 mulliganColliderSize;
    //Colliders offsets
    public float hand6cardsColliderXOffset;
    public float hand7cardsColliderXOffset;
    public float hand8cardsColliderXOffset;
    public float hand9cardsColliderXOffset;
    public float hand10cardsColliderXOffset;
    //Colliders sizes
    public float hand6cardsColliderXsize;
    public float hand7cardsColliderXsize;
    public float hand8cardsColliderXsize;
    public float hand9cardsColliderXsize;
    public float hand10cardsColliderXsize;

    //hero positions
    public Vector2 playerHeroPos;
    public Vector2 enemyHeroPos;

    //player and enemy positions of drawn card pos, on Z axis, higher then card, lower than ChatBox to make the card fly from there and above board
    public Vector3 playerCardDrawnPos;
    public Vector3 enemyCardDrawnPos;
    //player and enemy positions of placeholder for their fatigue damage
    public Vector2 playerFatiguePos;
    public Vector2 enemyFatiguePos;
    public Vector3 deckPlayerRotation;
    public Vector3 deckEnemyRotation;

    //decks scales
    public float deckPlayerScale = 1;
    public float deckEnemyScale = 0.9f;
    public float minionInPlayScale;
    public float spellPlayedScale = 0.5f;
    public float cardDrawnScale;

    //when an standard unit is summoned, the sizeFactor can change the default size of the unit end battle.
    //If sizeFactor is 0 nothing happens, 1 adjust the end size to its final position. If the unit has 1 health, that will be the magnitude of the changin size increase
    public float unitSummonedSizeFactor;

    public float inHandCardScale = 0.9f;
    public float cardInHandMovingOffset;
    public float cardInHandMovingScale = 1;
    //after all these scales, if the user is above card, the card size will be cardInHandShownScale (in adjustable variables)

    public float cardMulliganScale = 1.2f;
    //current size while in hand is cardInHandMovingScale

    public float heroInPlayScale = 0.95f;
    public float enemyUnitsScaleRatio = 0.93f;

    //cardInHand
    public float timeToScaleIntoMoving = 0.2f;
    public float minHeightToPlayCard = -2f;
    public float minMovementToPlayCard = .2f;
    public float cardInHandShownHeight = 2.7f;
    public float cardInHandShownExtraHeightAdj = -.9f;

    // Minions in play
    public float attackingMinionSizeIncrease = 1.1f;
    public float portentialTargetMinionSizeIncrease = 1.05f;

    //damage to target hero
    public float damageTextBumpTime = .2f;
    public float damageAfterBumpTime = .8f;
    public float damageTextOriginalScale = 1;
    public float damageIconOriginalScale = 0.7f;

    //Attack
    public float attackStepTime = .3f;
    public float attackMargin;
    //time to attack animation to complete a loop
    public float attackAnimRotTime = 1f;
    //active ranged abilities are declared
    public float targettingAnimTime = 1;
    public float minionDeathTime = .3f;
    public float deathTimeMinionDuration = .3f;
    public float deathTimeWarlordDuration = .5f;
    public float sneakAttackTime = .3f;

    public float chatBoxDefaultDuration = 2.5f;

    public float growInCemeteryTime = .3f;

    //Dimension of cards in cemetery
    public float cardInCemeteryScale = 0.65f;
    public Vector2 cardInCemeteryPos = new Vector2(-8.14f,-0.15f);
    public int cardInCemeteryRot = 8;
    public float inCemeteryXOffsetPerCard = 0.003f;
    public float inCemeteryYOffsetPerCard = 0.007f;
    public int maxActionsInCemetery = 4;


    public float timeDisplayAbility = 0.4f;
    public float minionReassembleTime = 0.3f;

    //Deck end turn animations
    public float timeToPositionCard = 0.2f;
    public float timeToDrawPlayerCard = 1f;
    public float timeToDrawEnemyCard = .3f;
    public float timeToDissolveMinionCard = .3f;
    public float timeToDissolveSpellCard = .5f;
    public float timeBeforeDissolveNonTargetSpellCard = 1.3f;
    public float timeBeforeDissolveTargetSpellCard = .3f;
    public float timeBeforeDissolveMinionCard = .2f;

    public float verticalMinionMargin = 1.7f;
    public float horizontalMinionMargin = 1;

    public Vector2 minionSpritePosInCardBeingPlayed = new Vector2(0, 0.61f);

    //basePower played
    public float timeToDisplayHeroPower = 1f;
    public float timeToDisplayUsedPower = .3f;
    public float stealthAlpha = .5f;

    public int instantPriority = 1;
    public int interruptPriority = 2;
    public int deathPriority = 1;
    public int backLashPriority = 1;
    public int receiveDamagePriority = 2;
    public int enchantedPriority = 1;
    public int cardPlayedPriority = 1;
    public int playerActionPriority;
    public int turnEndPriority;

    // game hidden "?" hidden card float values
    public float hiddenCardSize;
    public float unhiddenCardSize;
    public float timeToRotateHiddenCard;
    public float timeToGrowHiddenCard;
    public float timeToGrowHiddenCardDelay;

    public float tickTime = .1f;
    public float tickAngle = 5;

    public int heroLvl2XP;
    public float heroLvlXPMultiplier;

    public int maxHeroLevel;

    //events
    public int MaxDivision
    {
        get
        {
            return divisionsValues.Length - 1;
        }
    }

    public int[] divisionsValues;

    public int GetPlayerDivision(int rating)
    {
        for (int i = divisionsValues.Length - 1; i >= 0; i--)
        {
            if (rating >= divisionsValues[i])
                return i;
        }

        return 0;
    }

    public int ConvertTierToCheckPrize(int tier)
    {
        return divisionsValues.Length - 1 - tier;
    }

    public int GetHeroLevel(int expPoints)
    {
        int tempPoints = expPoints;
        for (int i = 1; i <= maxHeroLevel; i++)
        {
            if (tempPoints >= GetNextLevelXP(i))
                tempPoints -= GetNextLevelXP(i);
            else
                return i; //base player level is 1
        }

        return maxHeroLevel;
    }

    public int GetXPInLevel(int expPoints)
    {
        int tempPoints = expPoints;
        for (int i = 1; i <= maxHeroLevel; i++)
        {
            if (tempPoints >= GetNextLevelXP(i))
                tempPoints -= GetNextLevelXP(i);
            else
                return tempPoints;
        }
        return tempPoints;
    }

    public int GetNextLevelXP(int currentLevel)
    {
        return heroLvl2XP * currentLevel;
    }

    public int GetXPMissingToNextLevel(int expPoints)
    {
        int heroLevel = GetHeroLevel(expPoints);
        int nextLvlXP = GetNextLevelXP(heroLevel);
        int xpInLevel = GetXPInLevel(expPoints);
        return nextLvlXP - xpInLevel;
    }

    public float GetProgressInLevel(int expPoints)
    {
        int xpInLevel = GetXPInLevel(expPoints);

        int heroLevel = GetHeroLevel(expPoints);
        int nextLvlXP = GetNextLevelXP(heroLevel);

        float value = (float)xpInLevel / nextLvlXP;

        CustomDebug.Log("GetProgressInLevel, expPoints = " + expPoints + "; heroLevel = " + heroLevel + ", xpInLevel = " + xpInLevel + " / nextLvlXP = " + nextLvlXP + " = " + value);

        return value;
    }

    public int GetHeroXP(int heroLevel)
    {
        int tempValue = 1;
        for (int i = 1; i <= heroLevel; i++)
        {
            tempValue += GetNextLevelXP(i - 1);
        }

        return tempValue;
    }

    public Color GetLevelColor(int currentLevel, float currentAlpha)
    {
        Color tempColor = Color.green;
        tempColor.a = currentAlpha;
        return tempColor;
    }

    public int tipQueueSize = 3;

    public RawCardScript unavailablePower;


}
