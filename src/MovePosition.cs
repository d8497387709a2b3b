using System;
using System.Collections;
using UnityEngine;

namespace PrototypesForPublish.Moves
{
    public class MovePosition : MonoBehaviour
    {
        // Flies the transform along a quadratic Bezier curve from 'from' to 'to': the curve bends
        // by heightCoeff (up) and dxCoeff (sideways) times the distance; the speed (units a second)
        // starts at 'speed' and grows by 'accel' a second up to 'maxSpeed'. positionChanged gets
        // the progress 0..1 and the new position each frame; callback runs after arriving and endDelay.
        public void MovePositionByBezierTo(Vector3 from, Vector3 to, Quaternion fromRotation, Quaternion toRotation,
            Action callback, float speed, bool worldSpace, float heightCoeff, float dxCoeff, float accel, float maxSpeed,
            float delay, float endDelay, Action<float, Vector3> positionChanged)
        {
            StopAllCoroutines();
            StartCoroutine(MoveCoroutine(from, to, fromRotation, toRotation, callback, speed, worldSpace, heightCoeff,
                dxCoeff, accel, maxSpeed, delay, endDelay, positionChanged));
        }

        IEnumerator MoveCoroutine(Vector3 from, Vector3 to, Quaternion fromRotation, Quaternion toRotation,
            Action callback, float speed, bool worldSpace, float heightCoeff, float dxCoeff, float accel, float maxSpeed,
            float delay, float endDelay, Action<float, Vector3> positionChanged)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            float distance = Vector3.Distance(from, to);
            Vector3 control = (from + to) / 2f + new Vector3(dxCoeff * distance, heightCoeff * distance, 0f);
            float passed = 0f;
            float t = 0f;
            while (t < 1f)
            {
                speed = Mathf.Min(speed + accel * Time.deltaTime, maxSpeed);
                passed += speed * Time.deltaTime;
                t = distance > 0f ? Mathf.Min(passed / distance, 1f) : 1f;
                Vector3 pos = (1f - t) * (1f - t) * from + 2f * (1f - t) * t * control + t * t * to;
                if (worldSpace)
                {
                    transform.position = pos;
                    transform.rotation = Quaternion.Lerp(fromRotation, toRotation, t);
                }
                else
                {
                    transform.localPosition = pos;
                    transform.localRotation = Quaternion.Lerp(fromRotation, toRotation, t);
                }
                if (positionChanged != null)
                {
                    positionChanged(t, pos);
                }
                yield return null;
            }
            if (endDelay > 0f)
            {
                yield return new WaitForSeconds(endDelay);
            }
            if (callback != null)
            {
                callback();
            }
        }
    }
}
