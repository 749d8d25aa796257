/*
 * Sets a layer on a GameObject and, recursing depth-first through its transform children, on every
 * descendant.
 */
using UnityEngine;

namespace LockoutThree;

public static class GameObjectExtensions
{
    public static void ChangeLayerRecursive(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        for (var i = 0; i < gameObject.transform.childCount; i++)
        {
            gameObject.transform.GetChild(i).gameObject.ChangeLayerRecursive(layer);
        }
    }
}
