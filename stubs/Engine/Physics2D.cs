// Stand-in for Unity's 2D physics: Rigidbody2D, Collider2D, BoxCollider2D, CircleCollider2D and the
// fixed step. Bodies integrate velocity and gravity; every collider acts as a trigger (no collision
// response) and trigger enter/exit messages are sent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        [SerializeField] internal Vector2 velocityField;
        [SerializeField] internal float angularVelocityField;
        [SerializeField] internal float gravityScaleField = 1f;

        public Vector2 velocity
        {
            get { return velocityField; }
            set { velocityField = value; }
        }

        /// <summary>
        /// Degrees a second; kept, but the transform's rotation is not turned by it.
        /// </summary>
        public float angularVelocity
        {
            get { return angularVelocityField; }
            set { angularVelocityField = value; }
        }

        public float gravityScale
        {
            get { return gravityScaleField; }
            set { gravityScaleField = value; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            // The transform moves at once in this stub, whereas in Unity setting
            // Rigidbody2D.position moves the body and the transform follows after the next physics
            // step.
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        internal override void Attached()
        {
            if (!gameObjectField.isAsset)
            {
                Physics2D.bodies.Add(this);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] internal bool isTriggerField;
        [SerializeField] internal Vector2 offsetField;
        internal int id;

        public bool isTrigger
        {
            get { return isTriggerField; }
            set { isTriggerField = value; }
        }

        public Vector2 offset
        {
            get { return offsetField; }
            set { offsetField = value; }
        }

        /// <summary>
        /// The Rigidbody2D on this object or the nearest parent that has one.
        /// </summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; (object)t != null; t = t.parentField)
                {
                    var body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (Object.Alive(body))
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// World box, scaled by the transform's lossyScale; rotation is not applied.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 position = transform.position;
                var center = new Vector3(position.x + offsetField.x * scale.x, position.y + offsetField.y * scale.y, position.z);
                return new Bounds(center, Size(new Vector2(Math.Abs(scale.x), Math.Abs(scale.y))));
            }
        }

        internal virtual Vector3 Size(Vector2 absScale)
        {
            return Vector3.zero;
        }

        internal override void Attached()
        {
            if (!gameObjectField.isAsset)
            {
                Physics2D.AddCollider(this);
            }
        }

        internal override void EnabledChanged(bool value)
        {
            if (!value)
            {
                // Pairs are dropped silently here, whereas Unity, with
                // Physics2D.callbacksOnDisable at its default of true, sends OnTriggerExit2D when
                // a touching collider is disabled or destroyed.
                Physics2D.Forget(this);
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 sizeField = Vector2.one;

        public Vector2 size
        {
            get { return sizeField; }
            set { sizeField = value; }
        }

        internal override Vector3 Size(Vector2 absScale)
        {
            return new Vector3(sizeField.x * absScale.x, sizeField.y * absScale.y, 0f);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float radiusField = 0.5f;

        public float radius
        {
            get { return radiusField; }
            set { radiusField = value; }
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radiusField * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            }
        }

        internal override Vector3 Size(Vector2 absScale)
        {
            float d = 2f * radiusField * Math.Max(absScale.x, absScale.y);
            return new Vector3(d, d, 0f);
        }
    }

    /// <summary>
    /// The fixed step: gravity is (0, -9.81). Pairs of active, enabled colliders where at least one side
    /// has a Rigidbody2D (and not both the same one) are checked for overlap after bodies move.
    /// OnTriggerExit2D goes out for pairs that stopped overlapping, then OnTriggerEnter2D for new ones, to
    /// the behaviours on the collider's object and on its body's object. A collider that is deactivated,
    /// disabled or destroyed loses its pairs without messages.
    /// </summary>
    public static class Physics2D
    {
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly List<Collider2D> colliders = new List<Collider2D>();
        private static readonly Dictionary<long, KeyValuePair<Collider2D, Collider2D>> pairs = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();
        private static readonly HashSet<Collider2D> forgotten = new HashSet<Collider2D>();
        private static int nextId;

        internal static void Clear()
        {
            bodies.Clear();
            colliders.Clear();
            pairs.Clear();
            forgotten.Clear();
        }

        internal static void AddCollider(Collider2D c)
        {
            c.id = ++nextId;
            colliders.Add(c);
        }

        internal static void Forget(Collider2D c)
        {
            forgotten.Add(c);
            var drop = new List<long>();
            foreach (var pair in pairs)
            {
                if (pair.Value.Key == c || pair.Value.Value == c)
                {
                    drop.Add(pair.Key);
                }
            }
            foreach (var key in drop)
            {
                pairs.Remove(key);
            }
        }

        private static bool Live(Collider2D c)
        {
            return !c.destroyed && c.enabledField && c.gameObjectField.activeInHierarchy;
        }

        internal static void Simulate(float dt)
        {
            bodies.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);

            foreach (var body in bodies.ToArray())
            {
                if (body.destroyed || !body.gameObjectField.activeInHierarchy)
                {
                    continue;
                }
                Vector2 v = body.velocityField;
                // Gravity is fixed in this stub, while Unity reads the settable Physics2D.gravity;
                // drag, mass and body type (kinematic or static) also play no part here.
                v.y += -9.81f * body.gravityScaleField * dt;
                body.velocityField = v;
                Transform t = body.transform;
                Vector3 p = t.position;
                t.position = new Vector3(p.x + v.x * dt, p.y + v.y * dt, p.z);
            }

            forgotten.Clear();
            var live = new List<Collider2D>();
            foreach (var c in colliders)
            {
                if (Live(c))
                {
                    live.Add(c);
                }
            }
            int n = live.Count;
            var bodyOf = new Rigidbody2D[n];
            var box = new Bounds[n];
            var minX = new float[n];
            var order = new int[n];
            for (int i = 0; i < n; i++)
            {
                bodyOf[i] = live[i].attachedRigidbody;
                box[i] = live[i].bounds;
                minX[i] = box[i].min.x;
                order[i] = i;
            }
            Array.Sort((float[])minX.Clone(), order);

            // Sweep along x: only boxes whose x ranges meet are tested further.
            var current = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();
            for (int oi = 0; oi < n; oi++)
            {
                int i = order[oi];
                float maxX = box[i].max.x;
                for (int oj = oi + 1; oj < n; oj++)
                {
                    int j = order[oj];
                    if (minX[j] > maxX)
                    {
                        break;
                    }
                    // No layer collision matrix filters pairs here as it does in Unity; only the
                    // rigidbody rules below decide which pairs are tested.
                    if ((object)bodyOf[i] == null && (object)bodyOf[j] == null)
                    {
                        continue;
                    }
                    if ((object)bodyOf[i] == (object)bodyOf[j])
                    {
                        continue;
                    }
                    if (!box[i].Intersects(box[j]) || !Overlap(live[i], live[j], box[i], box[j]))
                    {
                        continue;
                    }
                    Collider2D a = live[i], b = live[j];
                    if (a.id > b.id)
                    {
                        Collider2D swap = a;
                        a = b;
                        b = swap;
                    }
                    current[Key(a, b)] = new KeyValuePair<Collider2D, Collider2D>(a, b);
                }
            }

            var exits = new List<long>();
            foreach (var key in pairs.Keys)
            {
                if (!current.ContainsKey(key))
                {
                    exits.Add(key);
                }
            }
            var enters = new List<long>();
            foreach (var key in current.Keys)
            {
                if (!pairs.ContainsKey(key))
                {
                    enters.Add(key);
                }
            }
            exits.Sort();
            enters.Sort();

            var ended = new List<KeyValuePair<Collider2D, Collider2D>>();
            foreach (var key in exits)
            {
                ended.Add(pairs[key]);
            }
            pairs.Clear();
            foreach (var pair in current)
            {
                pairs[pair.Key] = pair.Value;
            }

            // Only enter and exit are sent in this stub, and Unity's OnTriggerStay2D is never sent
            // for pairs that keep overlapping.
            foreach (var pair in ended)
            {
                Send(pair.Key, pair.Value, false);
            }
            foreach (var key in enters)
            {
                KeyValuePair<Collider2D, Collider2D> pair;
                if (current.TryGetValue(key, out pair))
                {
                    Send(pair.Key, pair.Value, true);
                }
            }
        }

        private static long Key(Collider2D a, Collider2D b)
        {
            return ((long)a.id << 32) | (uint)b.id;
        }

        private static void Send(Collider2D a, Collider2D b, bool enter)
        {
            if (!Usable(a) || !Usable(b))
            {
                return;
            }
            SendTo(a, b, enter);
            if (!Usable(a) || !Usable(b))
            {
                return;
            }
            SendTo(b, a, enter);
        }

        private static bool Usable(Collider2D c)
        {
            return Live(c) && !forgotten.Contains(c);
        }

        private static void SendTo(Collider2D self, Collider2D other, bool enter)
        {
            Deliver(self.gameObjectField, other, enter);
            Rigidbody2D body = self.attachedRigidbody;
            if ((object)body != null && body.gameObjectField != self.gameObjectField && Usable(self))
            {
                Deliver(body.gameObjectField, other, enter);
            }
        }

        private static void Deliver(GameObject go, Collider2D other, bool enter)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && !b.destroyed && go.activeInHierarchy)
                {
                    Engine.Send(b, enter ? b.messages.OnTriggerEnter2D : b.messages.OnTriggerExit2D, other);
                }
            }
        }

        private static bool Overlap(Collider2D a, Collider2D b, Bounds boxA, Bounds boxB)
        {
            var circleA = a as CircleCollider2D;
            var circleB = b as CircleCollider2D;
            if (circleA != null && circleB != null)
            {
                float r = circleA.WorldRadius + circleB.WorldRadius;
                float dx = boxA.center.x - boxB.center.x;
                float dy = boxA.center.y - boxB.center.y;
                return dx * dx + dy * dy <= r * r;
            }
            if (circleA != null)
            {
                return CircleBox(boxA.center, circleA.WorldRadius, boxB);
            }
            if (circleB != null)
            {
                return CircleBox(boxB.center, circleB.WorldRadius, boxA);
            }
            return true;
        }

        private static bool CircleBox(Vector3 center, float radius, Bounds box)
        {
            Vector3 lo = box.min, hi = box.max;
            float x = Math.Max(lo.x, Math.Min(center.x, hi.x));
            float y = Math.Max(lo.y, Math.Min(center.y, hi.y));
            float dx = center.x - x;
            float dy = center.y - y;
            return dx * dx + dy * dy <= radius * radius;
        }
    }
}
