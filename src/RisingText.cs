/*
 * Floating score text that rises, fades out and destroys itself. Each frame it is turned to match
 * the camera's rotation.
 */
using UnityEngine;
[RequireComponent (typeof(TextMesh))]
public class RisingText : MonoBehaviour {
   private Vector3 crds_delta;
   public Color color = Color.white;
   private float alpha, life_loss;
   private Camera cam;
    // Use this for initialization
    void Awake () {
       alpha = 1f;
        cam = Camera.main;
        
        crds_delta = new Vector3(0f, 1f, 0f);
        life_loss = 0.5f;
    }

    // Update is called once per frame
    void Update () {
        transform.Translate(crds_delta * Time.deltaTime);
        alpha -= Time.deltaTime * life_loss;
        GetComponent<Renderer>().material.color = new Color (color.r, color.g, color.b, alpha);
        if (alpha <= 0)
            Destroy(gameObject);
        transform.LookAt(cam.transform.position);
        transform.rotation = cam.transform.rotation;
    }
   
    public void setup(int points, float duration, float rise_speed) {
        GetComponent<TextMesh>().text = points.ToString();
        // Alpha falls from 1 at 1/duration per second, so the text lives for duration seconds.
        // Example: duration 2 gives a loss of 0.5 per second, the same as the Awake default.
        life_loss = 1f / duration;
        crds_delta = new Vector3(0f, rise_speed, 0f);
    }
}
