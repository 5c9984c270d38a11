/*
 * Shows one card row in the deck view: name, mana cost, army sprite and rarity colour, with a
 * warlord variant that hides the cost and prefixes a localized "Warlord" label. Touch handlers
 * record a press, and Update polls each frame to turn a steady press held past 0.3 seconds into a
 * request for the ViewDeckManager to display the card, then hides it again on release. SetupCard
 * must run before any press, because Update calls into the stored manager.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

    public class CardListDeckItemScript : MonoBehaviour {
        public TextMeshPro cardNameText;
        public TextMeshPro heroNameText;
        public TextMeshPro manaCostText;
        public TextMeshPro multipleCopiesText;
        public SpriteRenderer bg;
        public SpriteRenderer manaIcon;
        public SpriteRenderer army;
        public SpriteRenderer rarity;

        private ViewDeckManager manager;
        private bool clickedFlag;
        private float clickedTime = 0;
        private bool displayingCardFlag = false;
        private float clickedHeight;
        public RawCardScript rawCard { get; private set; }
        public bool isHero { get; private set; }
        private int column;
        private int row;

        public void SetupCard(ViewDeckManager manager, RawCardScript card, int column, int row, CardSprites cardSprites, bool multipleCopies, bool _ishero = false) {
            this.manager = manager;
            this.column = column;
            this.row = row;
            rawCard = card;
            bg.sprite = manager.currentOrigin == ViewDeckManager.ViewDeckOrigin.Event
                ? cardSprites.cardListBgCardOrange
                : cardSprites.cardListBgCard;
            // The warlord background overrides the origin-based background chosen just above.
            if (_ishero) {
                bg.sprite = cardSprites.cardListBgWarlord;
                
            }
            if (_ishero) {
                isHero = _ishero;
                manaCostText.gameObject.SetActive(false);
				manaIcon.gameObject.SetActive(false);
				cardNameText.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }
            
            multipleCopiesText.gameObject.SetActive(multipleCopies);
            UpdateDisplayData(rawCard, cardSprites);
        }

        private void UpdateDisplayData(RawCardScript card, CardSprites cardSprites) {
            // isHero is set in SetupCard before this call, so warlord rows fill heroNameText and
            // leave cardNameText hidden.
            if (isHero) {
                heroNameText.text = LocalizationManager.GetTranslation("MenuDeck/HUD/Warlord") + ": " + card.GetLocalizedCardName();
            }
            else {
                cardNameText.text = card.GetLocalizedCardName();
            }
            heroNameText.gameObject.SetActive(isHero);
            cardNameText.gameObject.SetActive(!isHero);
            manaCostText.text = card.manaCost.ToString();
            army.sprite = cardSprites.GetCardOverSpriteArmy(card.cardArmy);
            rarity.color = cardSprites.GetRarityColor(card.cardRarity);
            // Only rarities above 1 show the rarity marker.
            rarity.gameObject.SetActive(card.cardRarity > 1);
        }

        void OnTouchDown(Vector2 originalTouchPosition) {
            clickedFlag = true;
            clickedTime = Time.time;
            clickedHeight = transform.position.y;
        }

        private void OnTouchUp(Vector2 originalTouchPosition) {
            // Warlord rows keep clickedFlag on release, so their preview ends only when Update
            // sees the mouse button up.
            if (isHero) { return; }
            clickedFlag = false;
        }

        void OnTouchExit(Vector2 originalTouchPosition) {
            if (isHero) { return; }
            clickedFlag = false;
        }

        private void Update() {
            if (clickedFlag && Time.time - clickedTime > 0.3f) {
                // If the row itself moved more than 2 units vertically since the press, the press
                // is dropped instead of opening the card.
                if (Mathf.Abs(clickedHeight - transform.position.y) > 2) {
                    clickedFlag = false;
                }
                else {
                    displayingCardFlag = true;
                    // This repeats every frame while the hold lasts.
                    manager.DisplayCard(rawCard, column, row, true);
                }
            }

            // `|` binds tighter than `&&`, so this reads displayingCardFlag && (button released |
            // press cancelled).
            if (displayingCardFlag && !Input.GetMouseButton(0) | !clickedFlag) {
                clickedFlag = false;
                displayingCardFlag = false;
                manager.DisplayCard(rawCard, column, row, false);
            }
        }


    }
