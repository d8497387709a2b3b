/*
 * Keeps the sales from title data and picks the first that is currently active; Sale is null when
 * none is.
 */
using System.Collections.Generic;
using System.Linq;

public static class PlayfabTitleDataSalesContainer
{
    public static List<SaleInfo> sales = new List<SaleInfo>();

    public static SaleInfo Sale
    {
        get
        {
            return sales.FirstOrDefault(a => a.IsActive());
        }
    }

    public static bool SaleIsActive_s()
    {
        return Sale != null;
    }
}
