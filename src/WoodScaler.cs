/*
 * Fits a wooden frame panel to the screen's aspect ratio, measured against the canvas reference
 * ratio. Awake records base sizes and scales, then Resize sets the panel size, rescales the marked
 * elements and moves each between its 3:4 and 9:16 markers. Resize also shrinks scroll views while
 * scaling their content back up. It can be run again from the inspector context menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WoodScaler : MonoBehaviour 
{
    [SerializeField] private CanvasScaler canvas;
    [SerializeField] private RationDependant[] scalingElements;
    [SerializeField] private RectTransform[] scrollviewElements;

    private Vector3[] scalingElementsBaseScale;
    private Vector2[] scrollviewElementsBaseSizeDelta;
    private float baseHeight;
    private float prevRatio;

    [Serializable]
    public class RationDependant 
    {
        public Transform element;
        public Transform position_3_4;
        public Transform position_9_16;
    }
	
    private void Awake () 
    {
        // Base values must be captured before the first Resize, because Resize overwrites them.
        baseHeight = ((RectTransform)transform).sizeDelta.y;
        scalingElementsBaseScale = new Vector3[scalingElements.Length];

        for (int i = 0; i < scalingElements.Length; i++)
            scalingElementsBaseScale[i] = scalingElements[i].element.localScale; 

        scrollviewElementsBaseSizeDelta = new Vector2[scrollviewElements.Length];
        for (int i = 0; i < scrollviewElements.Length; i++)
            scrollviewElementsBaseSizeDelta[i] = ((RectTransform)scrollviewElements[i].GetChild(0)).sizeDelta;

        Resize();
    }

    [ContextMenu("Resize")]
    public void Menu_Resize() 
    {
        Resize();
    }

    private void Resize()
    {
        prevRatio = (float)ScreenController.width / (float)ScreenController.height;
        var currentRatio = canvas.referenceResolution.x / canvas.referenceResolution.y;
        // ratioCoeff is screen aspect over reference aspect. A 9:16 screen with a 3:4 reference
        // gives 0.5625 / 0.75 = 0.75, so 1 / ratioCoeff - 1 ≈ 0.333. At equal ratios it is 1, and
        // the extra term is 0.
        var ratioCoeff = prevRatio / currentRatio;
        var rt = (RectTransform)transform;
        // The width is only the sprite's extra width, which is zero when the ratios match, while
        // the height grows by 1 / ratioCoeff.
        rt.sizeDelta = new Vector2(GetComponent<Image>().sprite.textureRect.width * (1f / ratioCoeff - 1f), baseHeight / ratioCoeff);

        var delta = GetComponent<Image>().sprite.textureRect.width * (1f / ratioCoeff - 1f);
        for (int i = 0; i < scalingElements.Length; i++)
        {
            scalingElements[i].element.localScale = new Vector3(scalingElementsBaseScale[i].x / ratioCoeff, scalingElementsBaseScale[i].y / ratioCoeff, scalingElementsBaseScale[i].z);
            // A factor of 0 leaves the element at its 3:4 marker and a factor of 1 puts it at the
            // 9:16 marker; the 0.333 above places it a third of the way. z is forced to 0.
            scalingElements[i].element.localPosition = new Vector3(scalingElements[i].position_3_4.localPosition.x + (scalingElements[i].position_9_16.localPosition.x - scalingElements[i].position_3_4.localPosition.x) * (1f / ratioCoeff - 1f),
                                                                    scalingElements[i].position_3_4.localPosition.y + (scalingElements[i].position_9_16.localPosition.y - scalingElements[i].position_3_4.localPosition.y) * (1f / ratioCoeff - 1f), 0f);
        }

        for (int i = 0; i < scrollviewElements.Length; i++) 
        {
            // The scroll view shrinks by ratioCoeff while its content grows by 1 / ratioCoeff, so
            // the content keeps its on-screen size. The viewport narrows by delta, and the content
            // shifts right by the same amount.
            scrollviewElements[i].localScale = new Vector3(ratioCoeff, ratioCoeff, 1f);

            var viewport = ((RectTransform)scrollviewElements[i].GetChild(0));
            viewport.sizeDelta = new Vector3(scrollviewElementsBaseSizeDelta[i].x - delta, scrollviewElementsBaseSizeDelta[i].y);

            var content = ((RectTransform)viewport.GetChild(0));
            content.localScale = new Vector3(1f / ratioCoeff, 1f / ratioCoeff, 1f);
            content.localPosition = new Vector3(delta, content.localPosition.y, content.localPosition.z);
        }
    }
}
