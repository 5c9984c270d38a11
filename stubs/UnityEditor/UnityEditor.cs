// Stand-in for the Unity editor API (UnityEditor): only its namespace, which an editor-only file imports without using.
namespace UnityEditor
{
}
