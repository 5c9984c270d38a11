// Stand-in for Unity's UnityEngine.ScriptableObject (engine; not the real Unity code).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
