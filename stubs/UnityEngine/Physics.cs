// Stand-in for the Unity engine's camera and physics: an orthographic camera, ray casts against
// box colliders, and a small 2D integrator (gravity, drag, impulses, static boxes that bodies rest
// on, trigger enter messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Camera : Behaviour {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        public static Camera main {
            get {
                foreach (GameObject go in Engine.sceneObjects) {
                    if (go.tag == "MainCamera" && go.activeInHierarchy && !go.destroyed) {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null) return c;
                    }
                }
                return null;
            }
        }
        float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        /// <summary>
        /// Always uses orthographic math and ignores the camera's rotation, unlike Unity, which
        /// projects through the full camera transform and with perspective when orthographic is
        /// false.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * HalfWidth) * Screen.width + Screen.width / 2f,
                (p.y - c.y) / (2 * orthographicSize) * Screen.height + Screen.height / 2f, p.z - c.z);
        }
        public Ray ScreenPointToRay(Vector3 s) {
            Vector3 c = transform.position;
            Vector3 origin = new Vector3(c.x + (s.x - Screen.width / 2f) / Screen.width * 2 * HalfWidth,
                c.y + (s.y - Screen.height / 2f) / Screen.height * 2 * orthographicSize, c.z);
            // The ray always points along world forward, whatever the camera's rotation, unlike
            // Unity.
            return new Ray(origin, Vector3.forward);
        }
    }

    public static class LayerMask {
        public static int NameToLayer(string name) { return Engine.layers.TryGetValue(name, out int layer) ? layer : -1; }
    }

    public struct RaycastHit {
        public Collider collider;
        public Vector3 point;
        public float distance;
        /// <summary>
        /// On a default hit with no collider this throws, unlike Unity, which gives null.
        /// </summary>
        public Transform transform { get { return collider.transform; } }
    }

    public class Collider : Component {
        public bool enabled = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
            hit = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Bounds b = bounds;
            double tMin = 0, tMax = maxDistance;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-8) {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                double t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            hit = new RaycastHit { collider = this, distance = (float)tMin, point = ray.GetPoint((float)tMin) };
            return true;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                // Rotation is ignored here, unlike Unity, whose bounds enclose the rotated box.
                return new Bounds(transform.TransformPoint(center),
                    Vector3.Scale(size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            }
        }
    }

    public static class Physics {
        /// <summary>
        /// The default of -1 takes every layer, unlike Unity, whose default leaves out the Ignore
        /// Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1) {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (GameObject go in Engine.sceneObjects.ToList()) {
                if (!go.activeInHierarchy || go.pendingDestroy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go.components.OfType<Collider>()) {
                    if (c.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance)) {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }
    }

    public class Collider2D : Component {
        public bool enabled = true;
        public bool isTrigger;
        public Vector2 size = Vector2.one;
        public Vector2 center = Vector2.zero;
        internal void Box(out Vector2 min, out Vector2 max) {
            Vector3 s = transform.lossyScale;
            Vector2 c = transform.TransformPoint(center);
            Vector2 half = new Vector2(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y)) * 0.5f;
            min = c - half;
            max = c + half;
        }
        internal bool Live { get { return enabled && gameObject.activeInHierarchy && !gameObject.pendingDestroy && !destroyed; } }
    }

    public class BoxCollider2D : Collider2D { }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component {
        public Vector2 velocity = Vector2.zero;
        public float drag;
        public float gravityScale = 1f;
        public bool isKinematic;
        public float mass = 1f;
        internal Vector2 force;
        internal HashSet<Collider2D> touching = new HashSet<Collider2D>();

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) {
            if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }
    }

    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 point;
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        static List<Collider2D> Colliders() {
            List<Collider2D> all = new List<Collider2D>();
            foreach (GameObject go in Engine.sceneObjects.ToList()) {
                foreach (Collider2D c in go.components.OfType<Collider2D>()) {
                    if (c.Live) all.Add(c);
                }
            }
            return all;
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = -1) {
            foreach (Collider2D c in Colliders()) {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.Box(out Vector2 min, out Vector2 max);
                // Samples 21 points along the line and returns the first collider in scene order,
                // not the nearest hit as Unity does.
                for (int i = 0; i <= 20; i++) {
                    Vector2 p = start + (end - start) * (i / 20f);
                    if (p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y) {
                        return new RaycastHit2D { collider = c, point = p };
                    }
                }
            }
            return new RaycastHit2D();
        }

        internal static void Step(float dt) {
            List<Collider2D> colliders = Colliders();
            foreach (GameObject go in Engine.sceneObjects.ToList()) {
                Rigidbody2D body = go.GetComponent<Rigidbody2D>();
                if (body == null || !go.activeInHierarchy || go.pendingDestroy) continue;
                Collider2D own = go.GetComponent<Collider2D>();
                // A kinematic body does not move here at all, unlike Unity, where it still moves
                // by its velocity.
                if (!body.isKinematic) {
                    body.velocity += (gravity * body.gravityScale + body.force / body.mass) * dt;
                    body.velocity *= Mathf.Clamp01(1f - body.drag * dt);
                    if (body.velocity != Vector2.zero) {
                        go.transform.position += (Vector3)(body.velocity * dt);
                    }
                    if (own != null && !own.isTrigger) RestOnStaticBoxes(body, own, colliders, dt);
                }
                body.force = Vector2.zero;
                if (own == null || !own.Live) continue;
                own.Box(out Vector2 pmin, out Vector2 pmax);
                foreach (Collider2D trigger in colliders) {
                    if (!trigger.isTrigger || trigger.gameObject == go || !trigger.Live) continue;
                    trigger.Box(out Vector2 tmin, out Vector2 tmax);
                    bool overlaps = pmin.x <= tmax.x && pmax.x >= tmin.x && pmin.y <= tmax.y && pmax.y >= tmin.y;
                    if (overlaps && body.touching.Add(trigger)) {
                        // Only the trigger's object gets the message, and no exit message is ever
                        // sent, unlike Unity, which messages both objects and also sends
                        // OnTriggerExit2D.
                        trigger.gameObject.SendMessage("OnTriggerEnter2D", own, SendMessageOptions.DontRequireReceiver);
                    } else if (!overlaps) {
                        body.touching.Remove(trigger);
                    }
                }
            }
        }

        static void RestOnStaticBoxes(Rigidbody2D body, Collider2D own, List<Collider2D> colliders, float dt) {
            foreach (Collider2D c in colliders) {
                if (c.isTrigger || c.gameObject.GetComponent<Rigidbody2D>() != null || c == own) continue;
                own.Box(out Vector2 min, out Vector2 max);
                c.Box(out Vector2 smin, out Vector2 smax);
                bool overlaps = min.x < smax.x && max.x > smin.x && min.y < smax.y && max.y > smin.y;
                if (overlaps && min.y - body.velocity.y * dt >= smax.y - 0.25f) {
                    body.transform.position += new Vector3(0, smax.y - min.y, 0);
                    if (body.velocity.y < 0) body.velocity = new Vector2(body.velocity.x, 0);
                }
            }
        }
    }
}
