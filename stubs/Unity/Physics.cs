// Stand-in for the Unity engine's physics (not the real engine): box colliders, casts and
// the character controller, without wall collisions.
using System;
using System.Linq;

namespace UnityEngine
{
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance);

        // Casts the sphere's centre as a ray against each active box grown by the radius. A box
        // that holds the start is not hit.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            direction = direction.normalized;
            foreach (var box in Component.all.OfType<BoxCollider>().Where(b => b.gameObject.activeSelf))
            {
                Quaternion turn = box.transform.rotation;
                Quaternion back = Quaternion.Inverse(turn);
                Vector3 start = back * (origin - box.transform.position) - box.center;
                Vector3 way = back * direction;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int face = 0;
                for (int axis = 0; axis < 3; axis++)
                {
                    float extent = box.size[axis] / 2 + radius;
                    float enter = (-extent - start[axis]) / way[axis], leave = (extent - start[axis]) / way[axis];
                    if (enter > leave) (enter, leave) = (leave, enter);
                    if (enter > near) { near = enter; face = axis; }
                    far = Math.Min(far, leave);
                }
                if (near < 0 || near > far || near > maxDistance || near >= hitInfo.distance) continue;

                var normal = new Vector3();
                normal[face] = -Math.Sign(way[face]);
                normal = turn * normal;
                hitInfo = new RaycastHit { distance = near, normal = normal, point = origin + direction * near - normal * radius, transform = box.transform };
            }
            return hitInfo.transform != null;
        }
    }

    public class CharacterController : Component
    {
        public Vector3 center;
        public float height = 2f;
        public float radius = 0.5f;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public bool isGrounded { get; private set; }

        // Adds the motion. When it did not go up and a surface lies under the centre within half
        // the height (plus skin), the capsule's bottom stands skinWidth above it.
        public void Move(Vector3 motion)
        {
            transform.position += motion;
            Vector3 middle = transform.position + transform.rotation * center;
            isGrounded = false;
            if (motion.y <= 0 && Physics.Raycast(middle, Vector3.down, out RaycastHit hit, height / 2 + skinWidth))
            {
                transform.position += Vector3.up * (hit.point.y + skinWidth - (middle.y - height / 2));
                isGrounded = true;
            }
        }
    }
}
