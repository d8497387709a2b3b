/*
 * A sale from title data: active from startDate inclusive to endDate exclusive, compared with the
 * current UTC time, unless its saleId is saved as bought.
 */
using System;

[Serializable]
public class SaleInfo
{
    public string saleId;
    public string productId;
    public string oldProductId;
    public string nameKey;
    public string savePercent;
    public string saleTagFileName;
    public DateTime startDate;
    public DateTime endDate;

    /// <summary>
    /// Left out of serialization.
    /// </summary>
    [NonSerialized]
    public bool shown;

    public bool IsActive()
    {
        DateTime now = DateTime.UtcNow;
        return now >= startDate && now < endDate && !SaveManager.GetSaleBought(saleId);
    }
}
