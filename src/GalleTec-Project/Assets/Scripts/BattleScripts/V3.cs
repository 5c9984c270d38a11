/*
 * Exposes Vector3.zero as a static readonly field, Zero.
 */
using UnityEngine;

public static class V3
{
    public static readonly Vector3 Zero = Vector3.zero;
}
