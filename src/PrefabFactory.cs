using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Keeps every instance made from each prefab. An instance whose GameObject is inactive is free
/// and is handed out again before a new one is made.
/// </summary>
public static class PrefabFactory {
    static Dictionary<Component, List<Component>> pools = new Dictionary<Component, List<Component>>();

    public static T GetPrefab<T> (T prefab, Transform parent, bool resetTransform) where T : Component {
        List<Component> pool;
        if (!pools.TryGetValue(prefab, out pool)) {
            pool = new List<Component>();
            pools.Add(prefab, pool);
        }

        // Destroyed instances, from an unloaded scene, are skipped.
        var instance = (T)pool.FirstOrDefault(a => a && !a.gameObject.activeSelf);
        if (!instance) {
            instance = Object.Instantiate(prefab, parent);
            pool.Add(instance);
        }

        instance.transform.SetParent(parent, false);
        if (resetTransform) {
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
        }

        instance.gameObject.SetActive(true);
        return instance;
    }
}
