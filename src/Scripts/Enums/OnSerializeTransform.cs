/// <summary>
/// Options for which values of Transform component to serialize.
/// </summary>
/// <remarks>The most important axis for orientation are forward (Z) and up (Y).</remarks>
public enum OnSerializeTransform{
    /// <summary>Only synchronize Transform.position.</summary>
	OnlyPosition = 0,

    /// <summary>Only synchronize Transform.rotation.</summary>
    OnlyRotation = 1,

    /// <summary>Only synchronize Transform.localScale.</summary>
    OnlyScale = 2,

    /// <summary>Synchronize Transform.position and Transform.rotation</summary>
    PositionAndRotation = 3,

    /// <summary>Synchronize Transform.position, Transform.rotation and Transform.localScale.</summary>
    All = 4,
}
