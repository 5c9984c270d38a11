/*
 * Contract for creating GameObjects at a pose from a prefab id, and for destroying them.
 */
using UnityEngine;

public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}
