/// <summary>Options for ownership transfer of PhotonViews.</summary>
public enum OwnershipOption
{
    /// <summary>Exactly like in Photon Server 3: No ownership transfer.</summary>
    Fixed = 0,

    /// <summary>Ownership can be taken away from the current owner who can't object.</summary>
    Takeover = 1,

    /// <summary>Ownership transfer is only approved by the current owner. Ask with PhotonView.RequestOwnership()</summary>
    Request = 2
}
