/*
 * Drives one deck header in the deck menu. The DeckData setter fills in a saved deck's name, hero,
 * race and frame, and SetAsNew turns the header into a "new deck" slot with a plus icon.
 * SetMidVisible dims or restores the header, and SetLayer gives its sprites sorting orders based
 * on its index. The cardback slides in with two DOTween tweens kept in fields, so
 * RemoveCardbackAnimation can stop them and reset the image before a new run.
 */
using System;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class DeckHeaderScript : MonoBehaviour
{
    public TextMeshPro deckNameText;
    public SpriteRenderer heroHeader;
    public SpriteRenderer bgLight;
    public SpriteRenderer plusImage;
    public SpriteRenderer raceImage;
    public SpriteRenderer frameImage;
    public SpriteRenderer frameSideImage;
    public SpriteRenderer bgImage;
    public SpriteRenderer cardbackImage;

    public ClickButtonNavigationSwitchableInt clickMessage;

    public Vector3 cardbackOriginPos;
    public Vector3 cardbackDestinationPos;
    /// <summary>
    /// Set in Awake from the rotation the cardback has in the scene. SetCardback then tweens back
    /// to it, so Awake must have run first.
    /// </summary>
    private Quaternion cardbackDestinationRot;
    private SpriteRenderer[] midVisibleSprites;

    private CardDeck _deckData;
    public CardDeck DeckData
    {
        get
        {
            return _deckData;
        }
        set
        {
            _deckData = value;
            // A null deck is stored but leaves every visual as it was. Later, SetMidVisible treats
            // the header as an empty slot.
            if (value == null)
            {
                return;
            }
            deckNameText.text = value.deckName;
            // Needs a deck with a non-null deckHero.
            heroHeader.sprite = value.deckHero.cardSprite;
            heroHeader.gameObject.SetActive(true);
            plusImage.gameObject.SetActive(false);
            raceImage.gameObject.SetActive(true);
            frameImage.gameObject.SetActive(true);
            frameSideImage.gameObject.SetActive(true);
            cardbackImage.gameObject.SetActive(false);
        }
    }



    private Tweener cardbackMove, cardbackRot;

    private void Awake()
    {
        cardbackDestinationRot = cardbackImage.transform.localRotation;
    }

    public void SetArmy(Sprite army)
    {
        raceImage.sprite = army;
    }

    public void SetCardback(Sprite cardback)
    {
        // Stops any running tweens and puts the image back at cardbackOriginPos first. A second
        // call restarts from the origin instead of from wherever the last slide had reached.
        RemoveCardbackAnimation();
        cardbackImage.sprite = cardback;
        cardbackImage.gameObject.SetActive(true);
        cardbackMove = cardbackImage.transform.DOLocalMove(cardbackDestinationPos, 0.5f);
        cardbackRot = cardbackImage.transform.DOLocalRotateQuaternion(cardbackDestinationRot, 0.5f);
    }

    public void RemoveCardbackAnimation()
    {
        if (cardbackMove != null)
        {
            // Passing false stops the tween where it is without jumping to its end value.
            cardbackMove.Kill(false);
        }
        if (cardbackRot != null)
        {
            cardbackRot.Kill(false);
        }
        cardbackImage.gameObject.SetActive(false);
        cardbackImage.transform.localPosition = cardbackOriginPos;
        cardbackImage.transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
    }

    public void SetAsNew()
    {
        heroHeader.gameObject.SetActive(false);
        plusImage.gameObject.SetActive(true);
        raceImage.gameObject.SetActive(false);
        frameImage.gameObject.SetActive(false);
        frameSideImage.gameObject.SetActive(false);
        deckNameText.text = LocalizationManager.GetTranslation("MenuDeck/HUD/NewDeck");
        bgLight.gameObject.SetActive(false);
    }

    private int CountCardsInList(RawCardScript[] cardList)
    {
        // Counts only the filled slots, so [a, null, b] gives 2.
        return cardList.Where(x => x != null).Count();
    }

    private RawCardScript[] TrimDataList(RawCardScript[] cardList)
    {
        return cardList.Where(x => x != null).ToArray();
    }

    public void SetMidVisible(bool visible)
    {

        float alpha = 1f;

        if (!visible)
        {
            alpha = 0.5f;
            heroHeader.gameObject.SetActive(false);

            GetComponent<BoxCollider2D>().enabled = false;
            deckNameText.gameObject.SetActive(false);
            plusImage.gameObject.SetActive(false);
            frameImage.gameObject.SetActive(false);
            frameSideImage.gameObject.SetActive(false);
            raceImage.gameObject.SetActive(false);
            bgLight.gameObject.SetActive(false);
        }
        else
        {
            alpha = 1f;
            GetComponent<BoxCollider2D>().enabled = true;
            deckNameText.gameObject.SetActive(true);
            // The plus icon shows only when no deck is assigned.
            plusImage.gameObject.SetActive(_deckData == null);
        }

        // With a deck assigned, the background is fully transparent either way. An empty slot's
        // background gets alpha 1 when visible and 0.5 when hidden.
        bgImage.color = new Color(1f, 1f, 1f, _deckData != null ? 0 : alpha);
    }

    public void SetLayer(int i)
    {
        // Each header gets a band of ten orders starting at (totalCustomDecks - i) * 10, so lower
        // indices draw on top. For example, with 5 decks and i = 2 the base is 30, which puts the
        // name at 38 and bgLight at 49. Within a band the order runs frameSide, cardback, bg,
        // hero, plus, frame, name, race, then bgLight.
        deckNameText.sortingOrder = 8 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        heroHeader.sortingOrder = 5 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        bgLight.sortingOrder = 19 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        plusImage.sortingOrder = 6 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        raceImage.sortingOrder = 9 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        frameImage.sortingOrder = 7 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        frameSideImage.sortingOrder = 2 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        bgImage.sortingOrder = 4 + (GameStaticData.totalCustomDecks * 10 - i * 10);
        cardbackImage.sortingOrder = 3 + (GameStaticData.totalCustomDecks * 10 - i * 10);
    }
}
