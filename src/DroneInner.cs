/*
 * Makes an object drift around its path by adding sine-wave offsets on each axis. Start sets
 * random starting phases, and OnUpdate, which does work only when called, advances the angles.
 */
using UnityEngine;

public class DroneInner : MonoBehaviour {
        private float __speedX;

        private float __speedY;
       
        private float __speedZ;

        private float __amplitudeX;

        private float __amplitudeY;

        private float __amplitudeZ;

        private float __angleX;

        private float __angleY;

        private float __angleZ;

        private Vector3 __lastPosition;

        public void Start ()
        {
            __speedX = 40f;
            __speedY = 50f;
            __speedZ = 43f;

            __amplitudeX = 5f;
            __amplitudeY = 5f;
            __amplitudeZ = 5f;
            __angleX = UnityEngine.Random.Range(0, 360);
            __angleY = UnityEngine.Random.Range(0, 360);
            __angleZ = UnityEngine.Random.Range(0, 360);
            // Seeding the last offset makes the first OnUpdate move by a small change instead of
            // jumping by the full offset.
            this.__lastPosition = this.GetNewPos();
        }

        public void OnUpdate() {
                Vector3 newPos = this.GetNewPos();
                // Only the change in offset is added, so other movement of the transform is kept;
                // each axis stays within 5 units of where it would otherwise be.
                this.transform.position += newPos - this.__lastPosition;
                this.__lastPosition = newPos;
            // With the target and the max step both equal to speed times deltaTime, each angle
            // advances by exactly that step; at 40 degrees per second the x wave repeats every 9
            // seconds.
            this.__angleX = UnityEngine.Mathf.MoveTowardsAngle(this.__angleX, this.__angleX + this.__speedX * UnityEngine.Time.deltaTime, this.__speedX * UnityEngine.Time.deltaTime);
            this.__angleY = UnityEngine.Mathf.MoveTowardsAngle(this.__angleY, this.__angleY + this.__speedY * UnityEngine.Time.deltaTime, this.__speedY * UnityEngine.Time.deltaTime);
            this.__angleZ = UnityEngine.Mathf.MoveTowardsAngle(this.__angleZ, this.__angleZ + this.__speedZ * UnityEngine.Time.deltaTime, this.__speedZ * UnityEngine.Time.deltaTime);
        }

        private Vector3 GetNewPos()
        {
            Vector3 newPos = Vector3.zero;
            newPos.x = Mathf.Sin(this.__angleX * Mathf.Deg2Rad) * this.__amplitudeX;
            newPos.y = Mathf.Sin(this.__angleY * Mathf.Deg2Rad) * this.__amplitudeY;
            newPos.z = Mathf.Sin(this.__angleZ * Mathf.Deg2Rad) * this.__amplitudeZ;
            return newPos;
        }
}
