// Stand-in for the DarkTonic.MasterAudio namespace, imported by game files that use nothing of it (not the real Master Audio code).
namespace DarkTonic.MasterAudio
{
}
