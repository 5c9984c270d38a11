/*
 * Popup that shows a planet sprite, the event's localized name and description, and a countdown
 * text that is set by other code.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;

public class PlanetInfoPopup : PopupMenu
{
    public SpriteRenderer planetSpritePopup;
    public Localize eventNamePopupLocText;
    public Localize eventNameDescriptionLoc;
    public TextMeshPro eventTimerPopup;

    public IEnumerator OpenPopup(float timeToOpen, Sprite definedSprite, TimedEventMainData eventData)
    {
        // The base open animation finishes before the sprite and texts are filled in; the
        // description term is the name term with a _Desc suffix.
        yield return StartCoroutine(OpenPopup(timeToOpen));
        planetSpritePopup.sprite = definedSprite;
        eventNamePopupLocText.SetTerm("Event_Description/Event/" + eventData.UniqueId);
        eventNameDescriptionLoc.SetTerm("Event_Description/Event/" + eventData.UniqueId + "_Desc");
    }

    public void SetTimer(string time)
    {
        eventTimerPopup.text = time;
    }

    public void ClosePlanetpopup()
    {
        StartCoroutine(ClosePopup(0.5f));
    }
}
