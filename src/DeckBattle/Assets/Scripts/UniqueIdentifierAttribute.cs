/*
 * Empty marker attribute; deriving from Unity's PropertyAttribute lets a property drawer target
 * the serialized fields it marks.
 */
using UnityEngine;

public class UniqueIdentifierAttribute : PropertyAttribute
{
}
