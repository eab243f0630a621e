/*
 * Walks every descendant of a Transform, each child before its own subtree, and returns the first
 * whose name matches exactly, or null if none does.
 */
using UnityEngine;
public static class TransformDeepChildExtension
{
    //Depth-first search
    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        foreach (Transform child in aParent)
        {
            if (child.name == aName)
                return child;

            var result = child.FindDeepChild(aName);
            if (result != null)
                return result;
        }
        return null;
    }


}
