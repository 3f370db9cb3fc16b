// Stand-in for iTween's MoveTo and Stop: a linear move over the given time (local or world, scaled
// or real time), then the oncomplete message to the moved object.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
    Vector3 from, to;
    float duration, elapsed;
    bool local, realTime, stopped;
    string onComplete;

    public static void MoveTo(GameObject target, Hashtable args) {
        iTween tween = target.AddComponent<iTween>();
        tween.local = args.ContainsKey("islocal") && (bool)args["islocal"];
        tween.realTime = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
        tween.from = tween.local ? target.transform.localPosition : target.transform.position;
        tween.to = (Vector3)args["position"];
        tween.duration = args.ContainsKey("time") ? (float)args["time"] : 1f;
        tween.onComplete = args.ContainsKey("oncomplete") ? (string)args["oncomplete"] : null;
    }

    public static void Stop(GameObject target) {
        foreach (iTween tween in target.GetComponents<iTween>()) {
            tween.stopped = true;
            Destroy(tween);
        }
    }

    void Update() {
        if (stopped) return;
        elapsed += realTime ? Engine.FrameSeconds : Time.deltaTime;
        float k = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1f;
        // Progress is always linear, unlike iTween, whose default easing is easeOutExpo.
        Vector3 p = Vector3.Lerp(from, to, k);
        if (local) transform.localPosition = p; else transform.position = p;
        if (k >= 1f) {
            stopped = true;
            Destroy(this);
            if (onComplete != null) gameObject.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
        }
    }
}
