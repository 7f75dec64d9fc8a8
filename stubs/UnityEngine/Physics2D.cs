// Stand-in for UnityEngine (Unity engine) 2D physics, not rebuilt: Rigidbody2D moves by its velocity, Raycast hits nothing,
// contacts are sent by the host. Rigidbody2D, Collider2D and its kinds, Collision2D, Physics2D, RaycastHit2D, Bounds
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Static = 2 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public bool freezeRotation;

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
        public Vector2 offset;
        public bool usedByComposite;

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
            gameObject = other != null ? other.gameObject : null;
        }

        public GameObject gameObject { get; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        // physics is not rebuilt: a ray hits nothing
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

        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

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
}
