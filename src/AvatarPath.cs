/*
 * Moves a UI avatar step by step along a list of point transforms. At each step it leaves a copy
 * at the spot being left, so the avatar leaves a trail, and it toggles one "waiting" object per
 * step. Init must run before GoFurther: it clears the trail, resets the step index and places the
 * avatar at this object's position. Each GoFurther call either jumps to the next point or runs a
 * three-leg tween, then calls the optional callback.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class AvatarPath : MonoBehaviour
{
    [SerializeField]
    List<Transform> points;

    [SerializeField]
    public List<GameObject> waitingObjects;

    /// <summary>
    /// Index of the next point to move to; it is incremented only after the avatar arrives.
    /// </summary>
    int curPointIndex;

    /// <summary>
    /// Trail copies left behind by GoFurther, destroyed on the next Init.
    /// </summary>
    List<Transform> copies = new List<Transform>();

    Transform avatar;

    public Transform Avatar { get { return avatar; } }

    public void Init(Transform avatar)
    {
        copies.ForEach(t => Destroy(t.gameObject));
        copies.Clear();
        curPointIndex = 0;

        this.avatar = avatar;
        this.avatar.position = transform.position;
        InitWaitingObjects();
    }

    void InitWaitingObjects()
    {
        waitingObjects.ForEach(o => o.SetActive(false));
        // Only the first waiting object stays visible, so the list must not be empty.
        waitingObjects[0].SetActive(true);
    }

    public void GoFurther(float timeout, Action action)
    {
        // The copy is made in the same parent, and the avatar is moved to the end of the sibling
        // list so it draws above every copy.
        var copy = Instantiate(avatar, avatar.parent);
        avatar.SetAsLastSibling();
        copy.GetComponent<UIAvatar>().DisableArrows();
        copies.Add(copy);
        // Waiting objects are indexed one ahead of the points, so there must be one more waiting
        // object than the number of steps taken.
        waitingObjects[curPointIndex + 1].SetActive(true);
        // A negative timeout skips the animation and jumps straight to the point.
        if (timeout < 0)
        {
            avatar.position = points[curPointIndex].position;
            waitingObjects[curPointIndex + 1].SetActive(false);
            curPointIndex++;
            if (action != null)
                action();
        }
        else
            StartCoroutine(Go(timeout, action));
    }

    IEnumerator Go(float timeout, Action action)
    {
        yield return new WaitForSeconds(timeout);
        waitingObjects[curPointIndex + 1].SetActive(false);
        // The path is an L with a jog. For an avatar at (0,0) and a point at (4,10), it goes to
        // (0,5), then (4,5), then (4,10). The two-argument Vector3 sets z to 0 on the first two
        // legs.
        yield return StartCoroutine(MoveBetween(avatar.position, new Vector3(avatar.position.x, (points[curPointIndex].position.y + avatar.position.y)/2), easing1));
        yield return StartCoroutine(MoveBetween(avatar.position, new Vector3(points[curPointIndex].position.x, avatar.position.y), easing2));
        yield return StartCoroutine(MoveBetween(avatar.position, points[curPointIndex].position, easing3));
        curPointIndex++;
        if (action != null)
            action();
    }

    CustomTweensHelper.Easing easing1 = CustomTweensHelper.Easing.Normal;
    CustomTweensHelper.Easing easing2 = CustomTweensHelper.Easing.Normal;
    CustomTweensHelper.Easing easing3 = CustomTweensHelper.Easing.Normal;

    IEnumerator MoveBetween(Vector3 start, Vector3 finish, CustomTweensHelper.Easing easing)
    {
        SoundController.PlaySound(AudioClipName.cards_avatar_moving);
        float curTime = 0;
        // Each leg lasts a fixed half second and plays the moving sound once, so a full step takes
        // about 1.5 seconds plus the timeout.
        float moveTime = 0.5f;
        var moveVector = finish - start;
        float curFactor = 0;
        while (curTime < moveTime)
        {
            curTime += Time.deltaTime;
            curFactor = Mathf.Clamp01(curTime / moveTime);
            curFactor = CustomTweensHelper.GetCoeff(curFactor, easing);
            avatar.position = start + moveVector * curFactor;
            yield return null;
        }
    }
}
