// Stand-in for the 2D Toolkit UI and sprite parts the scripts use: text meshes, UI items with
// press/release/click events, touches, sprites and scrollable areas. Nothing is drawn.
using System;
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour {
    public string text = "";
    public void Commit() { }
    /// <summary>The font holds printable ASCII only.</summary>
    public bool HasUnsupportedCharacters(string s) {
        foreach (char c in s) {
            if (c < 32 || c > 126) return true;
        }
        return false;
    }
}

public struct tk2dUITouch {
    public TouchPhase phase;
    public int fingerId;
    public Vector2 position, deltaPosition;
    public float deltaTime;
    public tk2dUITouch(TouchPhase phase, int fingerId, Vector2 position, Vector2 deltaPosition, float deltaTime) {
        this.phase = phase;
        this.fingerId = fingerId;
        this.position = position;
        this.deltaPosition = deltaPosition;
        this.deltaTime = deltaTime;
    }
}

public class tk2dUIItem : MonoBehaviour {
    public event Action OnDown, OnRelease, OnClick;
    bool pressed;
    tk2dUITouch touch;

    public tk2dUITouch Touch { get { return touch; } }

    public void Press(tk2dUITouch touch) {
        this.touch = touch;
        pressed = true;
        OnDown?.Invoke();
    }

    public void Release() {
        OnRelease?.Invoke();
        if (pressed) {
            pressed = false;
            OnClick?.Invoke();
        }
    }
}

public class tk2dSprite : MonoBehaviour {
    public Color color = Color.white;
}

/// <summary>
/// A finger that goes down on the area's collider and moves drags the content container with it,
/// within ContentLength less VisibleAreaLength (in the area's own units).
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour {
    public GameObject contentContainer;
    public float ContentLength, VisibleAreaLength;
    float value;
    bool dragging;

    float Range { get { return Mathf.Max(0, ContentLength - VisibleAreaLength); } }

    /// <summary>0 shows the top of the content, 1 its end.</summary>
    public float Value {
        get { return value; }
        set {
            this.value = Mathf.Clamp01(value);
            Vector3 p = contentContainer.transform.localPosition;
            contentContainer.transform.localPosition = new Vector3(p.x, this.value * Range, p.z);
        }
    }

    void Update() {
        foreach (Touch touch in Input.touches) {
            Ray ray = Camera.main.ScreenPointToRay(touch.position);
            RaycastHit hit;
            if (touch.phase == TouchPhase.Began) {
                dragging = GetComponent<Collider>().Raycast(ray, out hit, 1000f);
            } else if (touch.phase == TouchPhase.Moved && dragging && Range > 0) {
                float from = Camera.main.ScreenPointToRay(touch.position - touch.deltaPosition).origin.y;
                Value += (ray.origin.y - from) / transform.lossyScale.y / Range;
            } else if (touch.phase == TouchPhase.Ended) {
                dragging = false;
            }
        }
    }
}
