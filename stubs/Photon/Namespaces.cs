// Stand-in for the PUN 2 namespaces that some game files import but use nothing of (not the real Photon code).
namespace Photon.Pun
{
}

namespace Photon.Realtime
{
}
