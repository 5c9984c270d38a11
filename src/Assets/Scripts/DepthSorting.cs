/*
 * Applies one setting to every Renderer or ParticleSystem under this object, inactive children
 * included: sorting order, sorting layer, a uniform particle scale, or starting playback. Each
 * call searches the hierarchy again, so children added later are reached too.
 */
using UnityEngine;

// Keeps an effect's renderers drawn at the depth of the card that carries it.
public class DepthSorting : MonoBehaviour
{
    public void SetSortingOrder(int order)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingOrder = order;
        }
    }

    public void SetSortingLayer(string layerName)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = layerName;
        }
    }

    public void ResizeParticles(float scale)
    {
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
        {
            p.transform.localScale = Vector3.one * scale;
        }
    }

    public void StartParticles()
    {
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
        {
            p.Play();
        }
    }
}
