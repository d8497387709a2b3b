/*
 * Each frame, shows the sale tag object exactly while some title-data sale is active; icons pairs
 * names with sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaleStateUpdater : SingleScript<SaleStateUpdater>
{
    [Serializable]
    public class IconSprite
    {
        public string name;
        public Sprite sprite;
    }

    public List<IconSprite> icons;

    [SerializeField] private GameObject go_saleTag;

    private void Update()
    {
        go_saleTag.SetActive(PlayfabTitleDataSalesContainer.SaleIsActive_s());
    }
}
