/*
 * Unity asset that wraps one AnimInfo so animation settings are stored as shared data.
 */
using UnityEngine;

public class CardAnim : ScriptableObject
{
    public AnimInfo animInfo;
}
