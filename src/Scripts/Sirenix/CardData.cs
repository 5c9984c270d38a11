/*
 * Holds one card's fields as a serializable record with public get/set properties and no logic, so
 * code that uses it reads and fills each field directly.
 */
using System;

[Serializable]
public class CardData
{
    public int id { get; set; }
    public string type { get; set; }
    public string cardName { get; set; }
    public string desc { get; set; }
    public int cost { get; set; }
    public int attack { get; set; }
    public int health { get; set; }
    public string race { get; set; }
    public int rarity { get; set; }
    public string sprite { get; set; }
    public string spriteSmall { get; set; }
    public string army { get; set; }
}
