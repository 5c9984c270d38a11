/*
 * Shows the event's planet sprite and opens a planet info popup. The popup is created once and
 * kept, parented to the manager's event info panel, and opened from this widget's position.
 * SetTimer passes on the countdown text only once that popup exists.
 */
using UnityEngine;

public class EventPlanetUI : MonoBehaviour
{
    public SpriteRenderer planetSprite;

    [DelayedAssetType(typeof(PlanetInfoPopup))]
    public DelayedAsset planetPopupPrefab;
    private PlanetInfoPopup planetPopup;

    private EventsMenuManager manager;
    private TimedEventMainData eventData;

    #region Setup
    public void Setup(EventsMenuManager manager, TimedEventMainData eventData)
    {
        this.manager = manager;
        this.eventData = eventData;
        planetSprite.sprite = manager.playerData.eventSprites.GetPlanetSprite(eventData.IntroSprite);
    }

    public void OnClickPlanetInfo()
    {
        if (planetPopup == null)
        {
            planetPopup = Instantiate(planetPopupPrefab.Load() as PlanetInfoPopup);
            planetPopup.transform.parent = manager.eventInfoUI.transform;
            planetPopup.startPos = transform;
            planetPopup.shade = manager.shade;
        }

        planetPopup.gameObject.SetActive(true);
        StartCoroutine(planetPopup.OpenPopup(0.15f, planetSprite.sprite, eventData));
    }
    #endregion

    #region Logic
    /// <summary>
    /// Called by the event info panel's per-frame countdown; before the first click there is no
    /// popup, so the text is dropped.
    /// </summary>
    public void SetTimer(string time)
    {
        if (planetPopup != null)
        {
            planetPopup.SetTimer(time);
        }
    }
    #endregion
}
