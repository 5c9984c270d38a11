using UnityEngine;

public class VarsDevice : ScriptableObject
{
    public float cardInHandShownScale = 1.1f;

    public float minYtoMove = -2.5f;
    public float moveCardYOffset = 0.7f;
    public float targetYOffset = 0.7f;

    public float displayCardXOffset;
    public float displayCardMinX;

    public float displayAbilitiesXOffset;
    public float displayAbilitiesYOffset;

    public Vector3 openTraitBoxSize; //had to create this because android is picky on box collider 2d sizes
    public float unitYOffsetAdjFactor;

}
