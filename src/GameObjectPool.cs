using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// LIFO stack of unused instances of one prefab, all kept under a single inactive parent.
/// </summary>
public class GameObjectPool {

    public const int DefaultPoolSize = 8;
    public const int DefaultPoolInitialSize = 4;

    /// Prefab for which we have created this pool
    private GameObject prefab;

    /// Parent of the objects that are stored in the pool. Maintains hierarchy between the objects to clean the scene properly
    private Transform poolParent;

    /// List of the objects in the pool
    private List<GameObject> objs;

    /// Default constructor, uses the default values for the pool size and pool initial size
    public GameObjectPool(GameObject prefab) : this(prefab, DefaultPoolSize, DefaultPoolInitialSize) {
        // NOTHING
    }

    /// Overloaded constructor that allows to specify the pool size and the initial size of the pool, useful in cases where
    /// you know the exact amount of objects that you are going to spawn
    public GameObjectPool(GameObject prefab, int poolSize, int poolInitialSize) {
        DebugUtils.Assert(prefab != null, "You can't generate a pool without a prefab");

        this.prefab = prefab;

        // Create a parent for the objects, so it tues up all the created objects in the pool
        GameObject parent = new GameObject("Pool " + prefab.name);
        // Because the parent is inactive, every child is inactive in the hierarchy without
        // changing its own active flag. That is what hides pooled objects.
        parent.SetActive(false);
        this.poolParent = parent.transform;

        // Create the list of objects
        this.objs = new List<GameObject>(poolSize);
        for (int i = 0; i < poolInitialSize; ++i) {
            GameObject clone = Object.Instantiate(prefab) as GameObject;
            clone.transform.parent = poolParent;
            // Prewarmed clones go through Push, the same path as returned objects.
            Push(clone);
        }


    }

    /// Returns the prefab used to spawn the objects for the pool. Useful when we want to reuse the pool to spawn a new kind of object
    public GameObject Prefab {
        get {
            return prefab;
        }
    }

    /// <summary>
    /// Destroys only the objects currently in the pool. Objects that were popped and not returned,
    /// and the parent itself, remain. Because the prefab is cleared, Pop must not be called on an
    /// empty pool afterwards.
    /// </summary>
    public void DestroyPool() {
        while (objs.Count > 0) {
            GameObject obj = objs[objs.Count - 1];
            objs.RemoveAt(objs.Count - 1);
            Object.Destroy(obj);
        }
        prefab = null;
    }

    /// Returns a gameObject from the pool. If the pool is empty, it instantiates a new one
    public GameObject Pop() {
        // Popped objects stay under the inactive parent, so the caller must reparent them before
        // they show.
        GameObject obj = null;
        if (objs.Count > 0) {
            obj = objs[objs.Count - 1];
            objs.RemoveAt(objs.Count - 1);

        } else { // The pool is empty, let's create a new one
            obj = Object.Instantiate(prefab) as GameObject;
            obj.transform.parent = poolParent;
        }
        return obj;
    }

    /// Takes an object and pushes it back to the pool
    public void Push(GameObject obj) {
        // There is no duplicate check. Pushing the same object twice lets two Pops return it.
        obj.transform.parent = poolParent;
        objs.Add(obj);
        
    }
}
