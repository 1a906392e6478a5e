/*
 * Links store purchases to the player's balances. The constructor registers every product ID with
 * the IAPManager, which later calls CheckProductFulfillment after an inventory query or a
 * purchase. That method credits coins or diamonds for an owned consumable and consumes it, or
 * makes doubled coins permanent for the durable product. The enums index the ID arrays, and the
 * value arrays follow the same order.
 */
using UnityEngine;
using OwnPlugin.IAP;

class GameIAP : IIAP
{
    string[] durableIDs = { "getdoublecoin" };
    public enum Durable
    {
        DOUBLE_COIN = 0
    }

    string[] consumableIDs = { "getcoin1", "getcoin2", "getcoin3", "getdiamonds1", "getdiamonds2", "getdiamonds3"  };
    public enum Consumable
    {
        COIN1 = 0,
        COIN2,
        COIN3,
        DIAMOND1,
        DIAMOND2,
        DIAMOND3
    }

    /// <summary>
    /// coinValues[i] is granted for consumableIDs[i], and diamondValues[i] for consumableIDs[i +
    /// 3].
    /// </summary>
    int[] coinValues = new int[3] { 5000, 35000, 320000 };
    int[] diamondValues = new int[3] { 50, 250, 2500 };

    PersonalManager personalMgr;
    IAPManager iapManager;

    public GameIAP(IAPManager manager)
    {
        iapManager = manager;
        personalMgr = PersonalManager.Instance;

        Init();
    }

    void Init()
    {
        string[] skus = new string[durableIDs.Length + consumableIDs.Length];
        int index = 0;
        for (int i = 0; i < durableIDs.Length; i++)
        {
            skus[index] = durableIDs[i];
            index++;
        }
        for (int i = 0; i < consumableIDs.Length; i++)
        {
            skus[index] = consumableIDs[i];
            index++;
        }

        // The same list is passed as both internal and store IDs, so each ID maps to itself.
        iapManager.Init(this, skus, skus);
    }

    /// <summary>
    /// Returns the coin values and then the diamond values, six entries in Consumable order.
    /// </summary>
    public int[] GetConsumableValues()
    {
        int[] returnVals = new int[coinValues.Length + diamondValues.Length];
        int index = 0;
        for (int i = 0; i < coinValues.Length; i++)
        {
            returnVals[index++] = coinValues[i];
        }
        for (int i = 0; i < diamondValues.Length; i++)
        {
            returnVals[index++] = diamondValues[i];
        }

        return returnVals;
    }

    public void CheckProductFulfillment()
    {
        // The || short-circuits, so a single call grants at most one product.
        if (CheckCoin() || CheckDiamond() || CheckDoubleCoin())
        {
            Debug.Log("Product fulfilled");
        }
    }

    bool CheckCoin()
    {
        int start = 0;
        int end = start + 2;

        for (int i = start; i <= end; i++)
        {
            string sku = consumableIDs[i];

            if (iapManager.HasPurchase(sku))
            {
                // Example: "getcoin2" at index 1 gives actualIndex 1 and adds 35000 coins.
                int actualIndex = i - start;

                int value = coinValues[actualIndex];
                personalMgr.AddCoin(value);
                iapManager.ConsumeProduct(sku);

                return true;
            }
        }

        return false;
    }

    bool CheckDiamond()
    {
        int start = (int)Consumable.DIAMOND1;
        int end = start + 2;

        for (int i = start; i <= end; i++)
        {
            string sku = consumableIDs[i];

            if (iapManager.HasPurchase(sku))
            {
                // Example: index 4 ("getdiamonds2") minus start 3 gives 1, so 250 diamonds are
                // added.
                int actualIndex = i - start;

                int value = diamondValues[actualIndex];
                personalMgr.AddDiamond(value);
                iapManager.ConsumeProduct(sku);

                return true;
            }
        }

        return false;
    }

    bool CheckDoubleCoin()
    {
        int start = (int)Durable.DOUBLE_COIN;
        string sku = durableIDs[start];

        // The durable product is never consumed, so once it is owned this returns true on every
        // later check.
        if (iapManager.HasPurchase(sku))
        {
            if (!personalMgr.IsCoinX2Forever())
            {
                personalMgr.SetCoinX2Forever();
            }

            return true;
        }

        return false;
    }

    public string GetProductID(Durable p)
    {
        int index = (int)p;
        return durableIDs[index];
    }

    public string GetProductID(Consumable p)
    {
        int index = (int)p;
        return consumableIDs[index];
    }
}
