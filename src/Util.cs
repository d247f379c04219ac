/*
 * Holds static helpers for Unity scenes and values: parsing hex colors, setting layers over a
 * whole transform tree, clearing or hiding children, building a scene path, vector and string
 * helpers, spawning under a parent, and testing whether a touch is over UI.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

internal static class Util {
    public static Color HexToColor(string hex) {

        // If the string contains "#" anywhere, its first character is dropped. For "#FF8000" this
        // leaves "FF8000", which gets "FF" appended and gives r 255, g 128, b 0, a 255.
        if (hex.Contains("#")) {
            hex = hex.Substring(1);
        }

        if (hex.Length == 6) {
            hex += "FF";
        }

        // Fewer than eight digits left at this point makes Substring throw.
        byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
        byte a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r,g,b,a);
    }

    public static void SetLayer(this Transform transform, int layer, bool force = false, params int[] ignore) {
        // An object already on an ignored layer keeps it unless force is set. Its children are
        // still visited.
        if (force || ignore == null || !ignore.Contains(transform.gameObject.layer)) {
            transform.gameObject.layer = layer;
        }
        foreach(Transform child in transform) {
            child.SetLayer(layer, force, ignore);
        }
    }
    public static void SetLayer(this GameObject gameObject, int layer, bool force = false, params int[] ignore) {
        gameObject.transform.SetLayer(layer, force, ignore);
    }

    public static void DestroyChildren(this Transform transform) {
        foreach (Transform child in transform) {
            // Unity delays Destroy until the end of the frame, so the children are still there
            // while this loop runs.
            Object.Destroy(child.gameObject);
        }
    }

    public static void DisableChildren(this Transform transform) {
        foreach (Transform child in transform) {
            child.gameObject.SetActive(false);
        }
    }

    public static void DestroyChildren(this GameObject gameObject) {
        gameObject.transform.DestroyChildren();
    }


    public static string GetPath(this GameObject gameObject) {
       return GetPath(gameObject.transform);  
    }

    public static string GetPath(this Transform transform) {
        var path = string.Empty;
        do {
            // Names are added at the front while walking up, so a leaf under Root/Child gives
            // "/Root/Child/Leaf".
            path = "/" + transform.name + path;
            transform = transform.parent;
        } while (transform != null);

        return path;
    }

    public static float SignedAngle(Vector2 from, Vector2 to) {
        // The sign comes from the 2D cross product: from (1,0) to (0,1) gives +90 and the reverse
        // gives -90. Mathf.Sign returns 1 for zero, so opposite vectors give +180.
        float sign = Mathf.Sign(from.x * to.y - from.y*to.x);
        return Vector2.Angle(from,to) * sign;
    }

    public static float MaxAbs(this Vector3 vector) {
        return Mathf.Max(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
    }

    public static string MaxLength(this string str, int maxLength) {
        // The ellipsis is added after the cut, so "abcdef" with a limit of 3 becomes "abc...", six
        // characters.
        return str.Length > maxLength ? str.Substring(0, maxLength) + "..." : str;
    }

    public static Color Darker(this Color color, float step) {
        // Alpha is left unchanged, and a step of 0.5 halves each colour channel.
        color.r *= step;
        color.g *= step;
        color.b *= step;
        return color;
    }

    public static Color Dim(this Color color, float a) {
        color.a = a;
        return color;
    }

    public static T ParseEnum<T>(string value) {
        // Matching ignores case. An unknown name throws.
        return (T) System.Enum.Parse(typeof(T), value, true);
    }

    public static GameObject SpawnInParent(GameObject prefab, GameObject parent) {
        GameObject obj = GameObject.Instantiate(prefab);
        //Preserve transform
        Vector3 oldPos = obj.transform.position;
        Quaternion oldRotation = obj.transform.rotation;
        Vector3 oldScale = obj.transform.lossyScale;

        obj.transform.parent = parent.transform;
        obj.transform.position = Vector3.zero;
        // The prefab's world position, rotation and lossy scale become local values under the
        // parent, so the object keeps its prefab offsets relative to the parent.
        obj.transform.localPosition = oldPos;
        obj.transform.rotation = Quaternion.identity;
        obj.transform.localRotation = oldRotation;
        obj.transform.localScale = oldScale;

        return obj;
    }

    public static bool IsOverUI(this Touch touch, params string[] ignoreName) {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = touch.position;
        List<RaycastResult> raycast = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycast);
        if (ignoreName != null) {
            for (int i = 0; i < ignoreName.Length; i++) {
                // Only the first hit with each ignored name is removed. The method returns false
                // as soon as no hits remain.
                int index = raycast.FindIndex(r => r.gameObject.name == ignoreName[i]);
                if (index > -1)
                    raycast.RemoveAt(index);
                if (raycast.Count == 0)
                    return false;
            }
        }

        return raycast.Count > 0;
    }

    public static bool AnyCameraEnabled() {
        for (int i = 0; i < Camera.allCamerasCount; i++) {
            if (Camera.allCameras[i].enabled)
                return true;
        }
        return false;
    }
}
