using UnityEngine;

namespace PaperCraft
{
    /// <summary>Sits on the main camera and keeps it at an offset from the unit it follows.</summary>
    public class CamMover : MonoBehaviour
    {
        public Transform target;
        public Vector3 offset = new Vector3(0f, 6f, -4f);

        public void Follow(Transform _target)
        {
            target = _target;
        }

        void Update()
        {
            if (target)
            {
                transform.position = target.position + offset;
            }
        }
    }
}
