/*
 * Makes a sprite list entry act as a button. Touch down shows the pressed sprite and touch exit
 * hides it. A release over the item hides it and sends message with param to target. While
 * pressedState is true, all three touch handlers do nothing and the army icon stays hidden.
 */
using UnityEngine;

public class ArmyListItem : MonoBehaviour
{
    public SpriteRenderer armyIcon;
    public SpriteRenderer iconBg;
    public SpriteRenderer pressedSprite;

    public GameObject target;

    public int param = 0;

    public string message = "OnClick";

    private bool _pressedState = false;

    public bool pressedState
    {
        get { return _pressedState; }
        set
        {
            _pressedState = value;
            armyIcon.gameObject.SetActive(!(_pressedState));
        }
    }

    void Start()
    {
        pressedSprite.gameObject.SetActive(false);
    }

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        if (this.pressedState) return;

        this.pressedSprite.gameObject.SetActive(true);
    }

    public void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if (this.pressedState) return;

        CustomDebug.Log("I'm clicked!: " + message);
        this.pressedSprite.gameObject.SetActive(false);

        if (target)
        {
            // DontRequireReceiver lets a target with no method of that name ignore the message
            // instead of logging an error.
            target.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (this.pressedState) return;

        this.pressedSprite.gameObject.SetActive(false);
    }
}
