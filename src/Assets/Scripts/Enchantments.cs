using UnityEngine;

// The enchantment cards that the battle itself casts (demon transformation, marks of chaos).
public class Enchantments : ScriptableObject
{
    public RawCardScript demonTransformation;
    public RawCardScript markOfKhorne;
    public RawCardScript markOfNurgle;
    public RawCardScript markOfSlaanesh;
    public RawCardScript markOfTzeentch;
}
