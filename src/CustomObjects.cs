/*
 * Spawns one instance of each configured prefab when the object wakes, parents it under this
 * object or under the slot machine's reels holder, and moves it to that parent's origin. The
 * instances are tracked so that OnDestroy can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomObjects : MonoBehaviour
{
    [System.Serializable]
    public class ObjectEntry
    {
        public Transform prefab;
        public TargetParent parent;
    }

    public enum TargetParent
    {
        Default,
        ReelsHolder
    }

    public ObjectEntry[] _objects;

    private SlotMachine _slotMachine;
    private List<Transform> _instances = new List<Transform>();

    private void Awake()
    {
        // Read in Awake, so for ReelsHolder entries the singleton must already be set.
        _slotMachine = SlotMachine.instance;

        foreach (ObjectEntry entry in _objects)
        {
            // Entries without a prefab are skipped and produce no instance.
            if (entry.prefab != null)
            {
                Transform obj = Instantiate(entry.prefab);

                Transform parent = null;
                switch (entry.parent)
                {
                    case TargetParent.Default:
                        parent = transform;
                        break;
                    case TargetParent.ReelsHolder:
                        parent = _slotMachine._reelsHolder;
                        break;
                }

                obj.parent = parent;
                // Set after parenting, so the object sits at its new parent's origin.
                obj.localPosition = Vector3.zero;

                _instances.Add(obj);
            }
        }
    }

    private void OnDestroy()
    {
        foreach (Transform obj in _instances)
        {
            // Unity's overloaded equality makes already-destroyed instances compare equal to null,
            // so they are skipped here.
            if (obj != null)
            {
                Destroy(obj.gameObject);
            }
        }

        _instances.Clear();
    }
}
