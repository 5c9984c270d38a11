// Stand-in for DOTween Pro's DG.Tweening.DOTweenAnimation (a library component; the game only holds a reference to one).
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
    }
}
