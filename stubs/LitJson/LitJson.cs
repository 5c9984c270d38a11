// Stand-in for the LitJson namespace, imported by game files that use nothing of it (not the real LitJSON code).
namespace LitJson
{
}
