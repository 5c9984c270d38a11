using System;

// The cosmetics a bot opponent shows on its profile.
[Serializable]
public class BotProfileData
{
    public CosmeticItem badge;
    public CosmeticItem cardback;
    public CosmeticItem warcry;
}
