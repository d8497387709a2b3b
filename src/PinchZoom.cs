/*
 * Pans a UI rect with one finger and pinch-zooms it with two, then springs it back to its starting
 * scale and position when the fingers lift. A gesture counts only after a touch begins inside the
 * rect, and moves are damped as they near the pan and zoom limits. WorldTourScreen.buttonsBlocked
 * is raised during a pinch or a long drag so the release is not read as a button tap.
 * ResetCoroutine animates the return and blocks input while it runs; InstantReset snaps back at
 * once.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class PinchZoom : MonoBehaviour
{
    private Vector3 baseScale;
    private Vector3 basePos;
    private float zoomSpeed = 0.01f;
    private float moveSpeed = 0.5f;
    private float minScale = 0.85f;
    private float maxScale = 1.5f;
    /// <summary>
    /// Pan is clamped to ±maxMove on each local axis, measured from zero rather than from basePos.
    /// </summary>
    private float maxMove = 100;
    private float resetScaleSpeed = 3f;
    private float resetPositionSpeed = 800f;
    private float screenScale;
    private float curTapTime;
    private bool resetting = false;
    private bool started;

    void Start()
    {
        baseScale = transform.localScale;
        basePos = transform.localPosition;

        // Converts screen pixels into canvas reference units, using the smaller reference/screen
        // ratio. For example, reference 1080x1920 on a 2160x3840 screen gives 0.5, so a 10-pixel
        // drag counts as 5 units.
        screenScale = Mathf.Min(transform.root.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution.x / ScreenController.width,
                                transform.root.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution.y / ScreenController.height);
    }

    void Update()
    {
        // No gesture handling while the spring-back runs or while any popup is open.
        if (resetting || Popup.IsShowing)
            return;

        // A gesture starts only when the first touch beginning this frame lands inside this rect.
        // started stays true until ResetCoroutine clears it.
        if (Input.touchCount >= 0)
            if (Input.touches.ToList().Any(t => t.phase == TouchPhase.Began))
                if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, Input.touches.First(t => t.phase == TouchPhase.Began).position))
                    started = true;

        if (started && Input.touchCount == 2) // Double touch
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved &&
                Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                WorldTourScreen.buttonsBlocked = true;
                // Store both touches.
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                // Find the position in the previous frame of each touch.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Find the magnitude of the vector (distance) between the touches in each frame.
                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Find the difference in the distances between each frame.
                float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                // Compares the sign of the pinch with the sign of baseScale - scale. Equal signs
                // mean the gesture moves further from base, so it is damped by the squared room
                // left to the limit: at scale 1.3 with base 1, zooming in has 0.2 room, giving a
                // factor of 0.04. A move back toward base uses the fixed factor maxScale -
                // baseScale.x. If either difference is zero, the ratio is NaN, the test fails and
                // the fixed factor applies.
                if (Math.Abs((deltaMagnitudeDiff / Mathf.Abs(deltaMagnitudeDiff)) - ((baseScale.x - transform.localScale.x) / (Mathf.Abs(baseScale.x - transform.localScale.x)))) < 0.1f)
                {
                    if (transform.localScale.x < baseScale.x)
                        deltaMagnitudeDiff *= Mathf.Pow(Mathf.Clamp(transform.localScale.x - minScale, 0f, maxScale - baseScale.x), 2);
                    else
                        deltaMagnitudeDiff *= Mathf.Pow(Mathf.Clamp(maxScale - transform.localScale.x, 0f, maxScale - baseScale.x), 2);
                }
                else
                    deltaMagnitudeDiff *= maxScale - baseScale.x;

                // A shrinking finger distance lowers the scale, and each axis is clamped to [0.85,
                // 1.5].
                transform.localScale = new Vector2(Mathf.Clamp(transform.localScale.x - deltaMagnitudeDiff * zoomSpeed * screenScale, minScale, maxScale),
                                               Mathf.Clamp(transform.localScale.y - deltaMagnitudeDiff * zoomSpeed * screenScale, minScale, maxScale));
            }
        }

        // A fresh single touch restarts the hold timer that tells a drag from a tap.
        if (Input.touchCount == 1)
            if (Input.GetTouch(0).phase == TouchPhase.Began)
                curTapTime = 0;

        if (started && Input.touchCount == 1)
            if(Input.GetTouch(0).phase == TouchPhase.Stationary || 
               Input.GetTouch(0).phase == TouchPhase.Moved)
                curTapTime += Time.deltaTime;

        if (started && Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // Only drags held for at least half a second block the buttons, so a quick swipe
                // still lets taps through.
                if (curTapTime >= 0.5f)
                    WorldTourScreen.buttonsBlocked = true; 
                Vector3 finalMove = Input.GetTouch(0).deltaPosition * screenScale;

                // Same sign test as the zoom: a drag away from the origin along an axis is scaled
                // by the room left to the limit. For example, at x = 50 with maxMove 100, a
                // rightward move is halved. A zero component gives NaN and skips the damping.
                if (Math.Abs((finalMove.x / Mathf.Abs(finalMove.x)) - (transform.localPosition.x / Mathf.Abs(transform.localPosition.x))) < 0.1f)
                    finalMove = new Vector3(finalMove.x * (maxMove - Mathf.Abs(transform.localPosition.x)) / maxMove, finalMove.y);
                if (Math.Abs((finalMove.y / Mathf.Abs(finalMove.y)) - (transform.localPosition.y / Mathf.Abs(transform.localPosition.y))) < 0.1f)
                    finalMove = new Vector3(finalMove.x, finalMove.y * (maxMove - Mathf.Abs(transform.localPosition.y)) / maxMove);

                // The move is then halved by moveSpeed and hard-clamped to ±maxMove.
                Vector3 newPosition = transform.localPosition + finalMove * moveSpeed;
                if (newPosition.x > maxMove) newPosition.x = maxMove;
                if (newPosition.x < -maxMove) newPosition.x = -maxMove;
                if (newPosition.y > maxMove) newPosition.y = maxMove;
                if (newPosition.y < -maxMove) newPosition.y = -maxMove;
                transform.localPosition = newPosition;
            }
        }
        // && binds tighter than ||, so this resets when a lone finger lifts, or when both of two
        // fingers lift in the same frame.
        if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended ||
            (Input.touchCount == 2 && Input.GetTouch(0).phase == TouchPhase.Ended && Input.GetTouch(1).phase == TouchPhase.Ended))
        {
            if (WorldTourScreen.buttonsBlocked)
                WorldTourScreen.buttonsBlocked = false;
            // The coroutine sets resetting before its first yield, so Update returns early from
            // the next frame and only one reset runs at a time.
            StartCoroutine(ResetCoroutine());
        }
    }

    /// <summary>
    /// Cancels any running reset and snaps back, so gestures can resume at once.
    /// </summary>
    public void InstantReset()
    {
        StopAllCoroutines();
        transform.localPosition = basePos;
        transform.localScale = baseScale;
        resetting = false;
    }

    private IEnumerator ResetCoroutine()
    {
        started = false;
        resetting = true;
        // The direction is taken once from the release point, and each axis moves by its share of
        // it.
        var deltaPos = (basePos - transform.localPosition).normalized;
        var deltascale = (baseScale - transform.localScale).normalized;
        // Within 15 units of position or 0.05 of scale counts as arrived.
        var posE = 15f;
        var scaleE = 0.05f;

        while (Mathf.Abs(transform.localScale.x - baseScale.x) >= scaleE || Mathf.Abs(transform.localPosition.x - basePos.x) >= posE || Mathf.Abs(transform.localPosition.y - basePos.y) >= posE)
        {
            if (Mathf.Abs(transform.localPosition.x - basePos.x) >= posE)
            {
                // Eases off near base: the factor is 1 at 60 or more units off (15 + 45) and falls
                // to 0.5 at 37.5 units or less.
                var offset = Mathf.Clamp((Mathf.Abs(transform.localPosition.x - basePos.x) - posE) / (posE * 3), 0.5f, 1f);
                transform.localPosition = new Vector3(transform.localPosition.x + deltaPos.x * resetPositionSpeed * offset * Time.deltaTime, transform.localPosition.y);

                // Snaps exactly to base once within tolerance, so the loop condition can be met.
                if (Mathf.Abs(transform.localPosition.x - basePos.x) <= posE)
                    transform.localPosition = new Vector3(basePos.x, transform.localPosition.y);
            }
            

            if (Mathf.Abs(transform.localPosition.y - basePos.y) >= posE)
            {
                var offset = Mathf.Clamp((Mathf.Abs(transform.localPosition.y - basePos.y) - posE) / (posE * 3), 0.5f, 1f);
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + deltaPos.y * resetPositionSpeed * offset * Time.deltaTime);

                if (Mathf.Abs(transform.localPosition.y - basePos.y) <= posE)
                    transform.localPosition = new Vector3(transform.localPosition.x, basePos.y);
            }
            
            if (Mathf.Abs(transform.localScale.x - baseScale.x) >= scaleE)
            {
                // Scale moves along the normalized direction of baseScale - scale at 3 units per
                // second and snaps to baseScale once within 0.05.
                transform.localScale += deltascale * resetScaleSpeed * Time.deltaTime;

                if (Mathf.Abs(transform.localScale.x - baseScale.x) <= scaleE)
                    transform.localScale = baseScale;
            }

            yield return null;
        }

        // Cleared only after all three checks pass, which lets Update handle input again.
        resetting = false;
    }
}
