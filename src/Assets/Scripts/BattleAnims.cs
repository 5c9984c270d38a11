/*
 * Fields only: a ScriptableObject asset whose prefab references are set in the Unity inspector and
 * stored with the asset, then read by field name. An unassigned field reads as null. Renaming a
 * field drops its stored value in existing assets unless FormerlySerializedAs keeps the old name.
 */
using UnityEngine;

// The battle's animation and effect prefabs.
public class BattleAnims : ScriptableObject
{
    /// <summary>
    /// These two dust fields are typed as ParticleSystem, so the inspector accepts only an object
    /// with that component, and Instantiate on them returns the component itself.
    /// </summary>
    public GameObject battleDoorPrefab;
    public GameObject tempObject;
    public ParticleSystem dustBlastBig;
    public ParticleSystem dustBlastSmall;

    /// <summary>
    /// One-shot animation prefabs, kept in alphabetical order of field name; Unity matches stored
    /// values by name, so reordering them loses nothing.
    /// </summary>
    public GameObject abilityLoadedUsableAnim;
    public GameObject abilityUsableAnim;
    public GameObject attackBigAnim;
    public GameObject attackSmallAnim;
    public GameObject backlashAnim;
    public GameObject battleHonourAnim;
    public GameObject berzerkAnim;
    public GameObject bloodThirstAnim;
    public GameObject cleaveAnim;
    public GameObject disappearUnitAnim;
    public GameObject dropPodDestroyAnim;
    public GameObject dropPodOpenAnim;
    public GameObject fastAnim;
    public GameObject flankAnim;
    public GameObject growthAnim;
    public GameObject growthEnemyAnim;
    public GameObject healAnim;
    public GameObject jamAnim;
    public GameObject loadAbilityAnim;
    public GameObject minionDeathAnim;
    public GameObject perfectionAnim;
    public GameObject playSpellNonTargetAnim;
    public GameObject playSpellTargetedAnim;
    public GameObject poisonStartAnim;
    public GameObject rageAnim;
    public GameObject relentlessAnim;
    public GameObject sacrificeAnim;
    public GameObject sentencedDamageAnim;
    public GameObject sentencedStartAnim;
    public GameObject sneakAttackAnim;
    public GameObject stealthExitAnim;
    public GameObject stealthStartAnim;
    public GameObject summonSicknessAnim;
    public GameObject survivorAnim;
    public GameObject unstunnableAnim;
    public GameObject warlordDeathAnim;

    /// <summary>
    /// Header only labels this group in the inspector; serialization and access are unchanged. This
    /// group is kept alphabetical too.
    /// </summary>
    [Header("Frames shown on units")]
    public GameObject bloodThirstPrefab;
    public GameObject cantAttackPrefab;
    public GameObject coraxUnstoppablePrefab;
    public GameObject dropPodPrefab;
    public GameObject flyingPrefab;
    public GameObject frontLinePrefab;
    public GameObject jammedPrefab;
    public GameObject mulliganButtonPrefab;
    public GameObject mulliganSelectedPrefab;
    public GameObject perfectionActivePrefab;
    public GameObject poisonPrefab;
    public GameObject shieldPrefab;
    public GameObject stealthPrefab;
    public GameObject stunnedPrefab;
    public GameObject unstoppablePrefab;
    public GameObject whileInPlayPrefab;
}
