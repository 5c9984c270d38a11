/*
 * StartPointer shows the hand at startPos and mirrors it for a left placement. For clickAndDrag it
 * also moves the hand to endPos and back without end. StopAnim kills that loop and hides the hand.
 */
using DG.Tweening;
using UnityEngine;

// The hand that shows the player what to click or drag in the tutorial.
public class TutorialPointer : MonoBehaviour
{
    public float dragDuration = 1.2f;
    private Tweener moveTween;

    public void StartPointer(TutorialPointerActions action, Transform startPos, Vector2 endPos, PointerRelativePos relativePos)
    {
        StopAnim();
        gameObject.SetActive(true);
        Vector3 scale = transform.localScale;
        // Only the sign of x is set, so the size is kept: a scale x of 2 becomes -2 for left and
        // stays 2 otherwise.
        scale.x = Mathf.Abs(scale.x) * (relativePos == PointerRelativePos.left ? -1 : 1);
        transform.localScale = scale;
        transform.position = startPos.position;
        if (action == TutorialPointerActions.clickAndDrag)
        {
            // -1 loops forever, and Yoyo plays every other loop backwards, until StopAnim.
            moveTween = transform.DOMove(endPos, dragDuration).SetLoops(-1, LoopType.Yoyo);
        }
    }

    public void StopAnim()
    {
        if (moveTween != null)
        {
            moveTween.Kill();
            moveTween = null;
        }
        gameObject.SetActive(false);
    }
}
