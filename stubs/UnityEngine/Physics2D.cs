// Stand-in for UnityEngine (Unity engine) 2D physics, not rebuilt: Rigidbody2D moves by its velocity, Raycast hits nothing,
// contacts are sent by the host. Rigidbody2D, Collider2D and its kinds, Collision2D, Physics2D, RaycastHit2D, Bounds, LayerMask
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public bool freezeRotation;

        public bool isKinematic {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity += force / (mass > 0f ? mass : 1f); }

        public void MovePosition(Vector2 target) { position = target; }

        // no gravity and no collisions: the body moves by its velocity each frame (called by the frame loop)
        void Update()
        {
            if (!simulated || bodyType == RigidbodyType2D.Static || !gameObject.activeInHierarchy) return;
            Vector2 step = velocity * Time.deltaTime;
            if (step.x != 0f || step.y != 0f) transform.position += new Vector3(step.x, step.y, 0f);
            if (!freezeRotation && angularVelocity != 0f)
                transform.rotation = Quaternion.Euler(0f, 0f, angularVelocity * Time.deltaTime) * transform.rotation;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public bool usedByComposite;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        // world box of the collider; the plain kind is a point at its position
        public virtual Bounds bounds {
            get { return new Bounds(Center, Vector3.zero); }
        }

        protected Vector3 Center {
            get {
                Vector3 s = transform.lossyScale;
                return transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                return new Bounds(Center, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        public override Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
                return new Bounds(Center, new Vector3(2f * r, 2f * r, 0f));
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
    }

    // joins the colliders on its object (those usedByComposite, else all others); its bounds enclose theirs
    public class CompositeCollider2D : Collider2D
    {
        public override Bounds bounds {
            get {
                bool any = false;
                Bounds result = new Bounds(Center, Vector3.zero);
                Collider2D[] all = GetComponents<Collider2D>();
                bool anyUsed = System.Array.Exists(all, c => c != this && c.usedByComposite);
                foreach (Collider2D c in all) {
                    if (c == this || c is CompositeCollider2D || (anyUsed && !c.usedByComposite)) continue;
                    if (!any) result = c.bounds;
                    else result.Encapsulate(c.bounds);
                    any = true;
                }
                return result;
            }
        }
    }

    // a contact the host reports: the other object of the contact
    public class Collision2D
    {
        public Collision2D(Collider2D other)
        {
            collider = other;
            gameObject = other != null ? other.gameObject : null;
        }

        public Collision2D(GameObject other)
        {
            gameObject = other;
            collider = other != null ? other.GetComponent<Collider2D>() : null;
        }

        public GameObject gameObject { get; }
        public Collider2D collider { get; }
        public Collider2D otherCollider;
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public Rigidbody2D rigidbody { get { return gameObject != null ? gameObject.GetComponent<Rigidbody2D>() : null; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        // physics is not rebuilt: a ray hits nothing
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return new RaycastHit2D(); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds other)
        {
            Encapsulate(other.min);
            Encapsulate(other.max);
        }

        public void SetMinMax(Vector3 lo, Vector3 hi)
        {
            extents = (hi - lo) * 0.5f;
            center = lo + extents;
        }

        public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
    }
}
