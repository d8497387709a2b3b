/*
 * Shop screen that remembers which screen opened it and returns there on back or escape. At init
 * it caches the grid's designed cell size and spacing and initializes every item. Each frame it
 * stretches cells and vertical spacing by how far the display is from 9:16, changing the grid only
 * when that factor changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopScreenUI : ScreenUI
{
    [SerializeField]
    private RectTransform header;
    [SerializeField]
    private Vector2 iPhoneXHeaderPos;

    public GridLayoutGroup grid;
    public List<ShopItem> items;

    Vector2 defaultCellSize;
    Vector2 defaultSpacing;

    private ScreenType prevScreen;

    float prevScale;

    protected override void InitScreen()
    {
        base.InitScreen();
        DeactivateScreen();

        // These unscaled bases are what Update multiplies, so rescaling never compounds on already
        // scaled values.
        defaultCellSize = grid.cellSize;
        defaultSpacing = grid.spacing;

        items.ForEach(a => a.Init());
    }

    protected override void SetIPhoneXLayout()
    {
        header.anchoredPosition = iPhoneXHeaderPos;
    }

    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(param);

        // The param must be a boxed ScreenType; any other object fails this cast.
        this.prevScreen = (ScreenType)param;
    }

    #region UI_HADLING

    public void Btn_Back()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);

        ScreenUI.ChangeScreen(prevScreen, true);
    }

    #endregion UI_HADLING

    public override void Update()
    {
        base.Update();

        float realRatio = (float)ScreenController.width / (float)ScreenController.height;
        float ratio = 9f / 16f;

        // For 1080x2340, realRatio ≈ 0.4615 and curScale ≈ 0.5625 / 0.4615 ≈ 1.219, so heights and
        // vertical gaps grow about 22%.
        float curScale = ratio / realRatio;

        // prevScale starts at 0, so the first frame always applies a scale.
        if (Mathf.Approximately(prevScale, curScale))
            return;

        prevScale = curScale;

        grid.cellSize = new Vector2(defaultCellSize.x, defaultCellSize.y * curScale);
        grid.spacing = new Vector2(defaultSpacing.x, defaultSpacing.y * curScale);
    }

    protected override void EscapeButtonPressed()
    {
        Btn_Back();
    }
}
