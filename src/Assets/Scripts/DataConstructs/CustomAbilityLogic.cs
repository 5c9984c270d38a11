/*
 * Base asset for scripted ability effects with virtual hooks. The base PlayAbility does nothing
 * and CanPlayAbility always returns true, so derived assets supply the behaviour.
 */
using UnityEngine;

[System.Serializable]
public class CustomAbilityLogic : ScriptableObject
{
    public TargetCriteria targetCriteria;

    public virtual void PlayAbility(BattleManager manager, AbilityData abilityData) 
    {
        //No actual logic required
    }

    public virtual bool CanPlayAbility(BattleManager manager, AbilityData abilityData)
    {
        return true;
    }
}
