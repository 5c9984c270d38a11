/*
 * Asset holding league prize entries, each mapping a tier and a rank range to a prize string.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LeaguePrize
{
    [SerializeField]
    public int tier;
    [SerializeField]
    public int startRank;
    [SerializeField]
    public int endRank;
    [SerializeField]
    public string prize;
}

public class LeaguePrizesObject : ScriptableObject {

    public List<LeaguePrize> prizes;

}
