using DG.Tweening;
using UnityEngine;

public class BaseMenu : MonoBehaviour
{
    public GameMenuManager manager { get; private set; }
    public PlayerDataManager playerData => manager.playerData; // Shortcut to Player Data
    public CardSprites cardSprites => manager.cardSprites; // Shortcut to Card Sprites
    public I2.Loc.Localize menuTitle => manager.menuTitle; // Shortcut to menu Title
    public BlockingOverlay blockingOverlay => manager.blockingOverlay; // Shortcut to blocking overlay
    public SoundAssetCollection soundCollection => manager.playerData.soundCollection; // Shortcut to Sound Asset Collection

    public void SetupManager(GameMenuManager manager)
    {
        this.manager = manager;
    }

    public virtual void SetupMenu()
    {   

    }

    public virtual void SetupMenuAfterAnims()
    {

    }
}
