/*
 * Sets a uniform scale once at start from screen aspect, clamped 1–1.6.
 */
using UnityEngine;

public class LogoScaler : MonoBehaviour
{
    void Start ()
    {
        var newScale = Mathf.Clamp(0.75f / Screen.width * Screen.height, 1f, 1.6f);
        transform.localScale = new Vector3(newScale, newScale);
    }
}
