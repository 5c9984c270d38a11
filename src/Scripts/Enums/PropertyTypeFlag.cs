/// <summary>Used to define the level of a property.</summary>
[System.Flags]
public enum PropertyTypeFlag : byte
{
    None = 0x00,
    Game = 0x01,
    Actor = 0x02,
    GameAndActor = Game | Actor
}
