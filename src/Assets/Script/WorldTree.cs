/*
 * Stores up to two child transforms that the tree's push handling also pushes. While slot 0 is
 * empty, an add fills it; otherwise the add goes to slot 1, replacing what was there. GetChildrens
 * returns a fresh array of the filled slots. Disabling clears both slots.
 */
using UnityEngine;

public class WorldTree : MonoBehaviour
{

    private Transform[] childrens;
    // Use this for initialization

    void Awake()
    {
        childrens = new Transform[2];
    }

    public void AddChildren(Transform t)
    {
        int idx = childrens[0] == null ? 0 : 1;

        childrens[idx] = t;
    }

    public Transform[] GetChildrens()
    {
        if (childrens[0] == null)
        {
            return new Transform[] { };
        }
        else if (childrens[1] == null)
        {
            return new Transform[] { childrens[0] };
        }
        else
        {
            return new Transform[] { childrens[0], childrens[1] };
        }
    }

    void OnDisable()
    {
        childrens[0] = null;
        childrens[1] = null;
    }
}
