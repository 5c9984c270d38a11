/*
 * Spawns the configured menu effect prefabs under this object, either at once or after each
 * entry's delay. It can later switch the spawned objects on or off. The list of spawned objects is
 * the shared state: switching on while that list is empty triggers a spawn instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuAnimController : MonoBehaviour
{
    [SerializeField]
    private List<AnimElement> menuAnimations;

    private List<GameObject> animList = new List<GameObject>();

    public MenuAnimController()
    {
    }

    public void ChangeParticleFXState(bool state)
    {
        // Switching on with nothing spawned loads the menu. Switching off with nothing spawned
        // does nothing.
        if (state && this.animList.Count == 0)
        {
            this.LoadMenu();
            return;
        }
        for (int i = 0; i < this.animList.Count; i++)
        {
            this.animList[i].SetActive(state);
        }
    }

    public void LoadMenu()
    {
        if (this.menuAnimations == null || this.menuAnimations.Count == 0)
        {
            return;
        }
        for (int i = 0; i < this.menuAnimations.Count; i++)
        {
            if (this.menuAnimations[i].prefab != null)
            {
                if (this.menuAnimations[i].delay <= 0f)
                {
                    this.PlayAnim(this.menuAnimations[i]);
                }
                else
                {
                    base.StartCoroutine(this.PlayDelayedAnim(this.menuAnimations[i]));
                }
            }
        }
    }

    private void PlayAnim(AnimElement animElement)
    {
        // When particles are disabled, nothing is spawned or recorded, so a later switch-on calls
        // LoadMenu again.
        if (GameStaticData.disableParticles)
        {
            return;
        }
        GameObject animObject = UnityEngine.Object.Instantiate<GameObject>(animElement.prefab, animElement.position, Quaternion.identity);
        animObject.transform.SetParent(base.transform);
        animObject.transform.rotation = Quaternion.Euler(animElement.rotation);
        this.animList.Add(animObject);
    }

    private IEnumerator PlayDelayedAnim(AnimElement animElement)
    {
        yield return new WaitForSeconds(animElement.delay);
        // This check skips the spawn if the controller was destroyed during the delay.
        if (this != null)
        {
            this.PlayAnim(animElement);
        }
    }

}
