/*
 * Reveals a timed offer by swapping a closed coffer image for an open one. Setup resets the popup
 * to its closed state, and opening starts a coroutine that swaps the images after a second and
 * shows the animation 0.1 seconds later.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimedOfferPopup : PopupMenu
{
    [SerializeField]
    private Image closedCoffer;

    [SerializeField]
    private Image openCoffer;

    [SerializeField]
    private GameObject openCofferAnim;

    [SerializeField]
    private TMP_Text timeLeft;

    public void Setup()
    {
        closedCoffer.gameObject.SetActive(true);
        openCoffer.gameObject.SetActive(false);
        openCofferAnim.gameObject.SetActive(false);
    }
    protected override void OnOpened()
    {
        StartCoroutine(OpenCofferAnim());
    }
    private IEnumerator OpenCofferAnim()
    {
        yield return new WaitForSeconds(1);
        // Skips the swap if the popup stopped being active and enabled during the wait.
        if (gameObject != null && isActiveAndEnabled)
        {
            closedCoffer.gameObject.SetActive(false);
            openCoffer.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            openCofferAnim.gameObject.SetActive(true);
        }
    }
}
