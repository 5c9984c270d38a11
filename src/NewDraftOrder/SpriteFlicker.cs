/*
 * Fades the assigned sprite in once when the object starts, and does nothing if no renderer is
 * set.
 */
using DG.Tweening;
using UnityEngine;

public class SpriteFlicker : MonoBehaviour
{

    [SerializeField] private SpriteRenderer spriteToFlicker;

    [SerializeField] private float timeToFlicker;
    
    // Start is called before the first frame update
    void Start()
    {
        if(spriteToFlicker == null)
        {
            return;
        }
        
        spriteToFlicker.SetSpriteAlpha(0);
        
        // The OutBounce ease makes the alpha bounce as it nears 1.
        spriteToFlicker.DOFade(1, timeToFlicker).SetEase(Ease.OutBounce);
    }

    
}
