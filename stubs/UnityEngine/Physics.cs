// Stand-in for the Unity engine: rigid bodies, colliders and a plain physics step: bodies fall and
// rest on mesh colliders below them, and trigger boxes tell what comes into them. No sideways
// collisions, no rotation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Impulse exists in this stub, and AddForce adds the force to velocity whatever the mode.
    /// Unity's ForceMode also has Force, Acceleration and VelocityChange.
    /// </summary>
    public enum ForceMode { Impulse }

    /// <summary>A body of mass 1.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        internal Collider contact;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        internal readonly HashSet<Collider> inside = new HashSet<Collider>();
    }

    /// <summary>An axis-aligned box of size around its object's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        /// <summary>How far a body steps up onto a surface, or down to stay on one it stands on.</summary>
        const float STEP = 0.5f;

        /// <summary>Runs after FixedUpdate, as Unity does.</summary>
        internal static void Step(float dt)
        {
            List<MeshCollider> grounds = Scene.All<MeshCollider>().Where(c => !c.isTrigger && c.sharedMesh != null).ToList();
            List<BoxCollider> triggers = Scene.All<BoxCollider>().Where(c => c.isTrigger).ToList();
            foreach (Rigidbody body in Scene.All<Rigidbody>().ToList())
            {
                Vector3 start = body.transform.position;
                // Gravity acts on every body here. Unity skips bodies that have useGravity off or
                // isKinematic on.
                body.velocity += gravity * dt;
                Vector3 p = start + body.velocity * dt;
                MeshCollider ground = null;
                float height = float.MinValue;
                Vector3 normal = Vector3.up;
                foreach (MeshCollider c in grounds)
                {
                    if (c.gameObject != body.gameObject && SurfaceUnder(c, p, start.y + STEP, ref height, ref normal)) ground = c;
                }
                bool resting = ground != null && body.velocity.y <= 0 && p.y <= height + (body.contact != null ? STEP : 0);
                if (resting)
                {
                    p.y = height;
                    body.velocity.y = 0;
                }
                body.transform.position = p;
                Touch(body, resting ? ground : null, new ContactPoint { normal = normal });

                Collider own = body.gameObject.GetComponents<Collider>().FirstOrDefault(c => !c.isTrigger);
                if (own == null) continue;
                foreach (BoxCollider trigger in triggers)
                {
                    Vector3 d = p - trigger.transform.position;
                    // Containment here tests only the body's position point against an unrotated,
                    // unscaled box at the trigger's position. Unity overlaps the body's collider
                    // with the box as placed by its center, rotation and scale.
                    bool within = System.Math.Abs(d.x) <= trigger.size.x / 2 && System.Math.Abs(d.y) <= trigger.size.y / 2 && System.Math.Abs(d.z) <= trigger.size.z / 2;
                    // Leaving a box only drops the collider from the set here. Unity also sends
                    // OnTriggerExit, which this stub never does.
                    if (!within) trigger.inside.Remove(own);
                    else if (trigger.inside.Add(own)) SendAll(trigger.gameObject, "OnTriggerEnter", own);
                }
            }
        }

        /// <summary>
        /// The highest triangle of the collider's mesh under p that is not above limit; the mesh
        /// is placed at the collider's position.
        /// </summary>
        static bool SurfaceUnder(MeshCollider collider, Vector3 p, float limit, ref float height, ref Vector3 normal)
        {
            Mesh mesh = collider.sharedMesh;
            Vector3 o = collider.transform.position;
            float x = p.x - o.x, z = p.z - o.z;
            if (x < mesh.min.x || x > mesh.max.x || z < mesh.min.z || z > mesh.max.z) return false;
            bool found = false;
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                float area = (b.x - a.x) * (c.z - a.z) - (c.x - a.x) * (b.z - a.z);
                if (System.Math.Abs(area) < 1e-6f) continue;
                float wb = ((x - a.x) * (c.z - a.z) - (c.x - a.x) * (z - a.z)) / area;
                float wc = ((b.x - a.x) * (z - a.z) - (x - a.x) * (b.z - a.z)) / area;
                if (wb < 0 || wc < 0 || wb + wc > 1) continue;
                float y = o.y + a.y + wb * (b.y - a.y) + wc * (c.y - a.y);
                if (y > limit || y <= height) continue;
                height = y;
                normal = Vector3.Cross(b - a, c - a).normalized;
                if (normal.y < 0) normal = -normal;
                found = true;
            }
            return found;
        }

        /// <summary>Starts, keeps or ends the body's contact, telling the body's scripts.</summary>
        static void Touch(Rigidbody body, Collider ground, ContactPoint contact)
        {
            Collider previous = body.contact;
            body.contact = ground;
            if (previous != null && previous != ground)
            {
                SendAll(body.gameObject, "OnCollisionExit", new Collision { collider = previous, contacts = new ContactPoint[0] });
            }
            if (ground != null)
            {
                SendAll(body.gameObject, previous == ground ? "OnCollisionStay" : "OnCollisionEnter", new Collision { collider = ground, contacts = new[] { contact } });
            }
        }

        static void SendAll(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>()) Scene.Send(script, message, argument);
        }
    }
}
