/// <summary>
/// Covers most common cases how to synchronize a Rigidbody.
/// </summary>
/// <remarks>
/// Typically, only velocity is being synchronized. When a player doesn't write the position it will use its velocity to make the object move (interpolate).
/// So the illusion of moving physically simulated objects among networked clients can be achieved.
/// Additionally, position and angle might be of interest.<br/>
/// To simplify this, a networked Rigidbody can just synchronize All:
/// velocity, angular velocity, position and rotation. There is no way to change this at runtime as it's assumed to be a one-time decision.
/// </remarks>
public enum OnSerializeRigidBody
{
    /// <summary>Synchronizes Rigidbody.velocity.</summary>
    OnlyVelocity = 0,

    /// <summary>Synchronizes Rigidbody.angularVelocity</summary>
    OnlyAngularVelocity = 1,

    /// <summary>Synchronizes Rigidbody.velocity, Rigidbody.angularVelocity, Transform.position and Transform.rotation</summary>
    All = 2,
}
