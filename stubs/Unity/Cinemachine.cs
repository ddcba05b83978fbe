// Stand-in for the Cinemachine package (not the real package): a virtual camera that places
// the main camera behind what it follows.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;

        public T GetCinemachineComponent<T>() => GetComponent<T>();

        void LateUpdate()
        {
            var body = GetComponent<Cinemachine3rdPersonFollow>();
            Camera.main.transform.position = Follow.position + Follow.rotation * (body.ShoulderOffset - Vector3.forward * body.CameraDistance);
        }
    }

    public class Cinemachine3rdPersonFollow : MonoBehaviour
    {
        public float CameraDistance = 2f;
        public Vector3 ShoulderOffset;
    }
}
