/*
 * Contract for objects that read or write their state through a Photon stream.
 */
using ExitGames.Client.Photon;

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
