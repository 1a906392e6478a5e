/*
 * Pairs an offered item code with its price, and maps item codes to display names. The integer
 * constants are the item codes. The static GetItemName passes the GameEnum value for each code to
 * GUIManager.GetString, and the instance overload forwards its own item.
 */
using UnityEngine;

public struct OfferItem
{
	public const int MAGNET = 0;
	
	public const int COINX2 = 1;
	
	public const int STAFFLV2 = 2;
		
	public const int STAFFLV3 = 3;
	
	public const int BARBAR = 4;
	
	public const int KING = 5;
	
	public const int XMAS = 6;

	public const int GRINNINGDRAGON = 7;
	
	public readonly int item;
	
	public readonly int price;
	
	public OfferItem(int item, int price)
	{
		this.item = item;
		this.price = price;
	}
	
	public string GetItemName()
	{
		return GetItemName(item);
	}
	
	public static string GetItemName(int item)
	{
		switch (item)
		{
			case MAGNET: 
				return GUIManager.GetString(GameEnum.PowerUp.MAGNET);
			case COINX2:
				return GUIManager.GetString(GameEnum.PowerUp.COIN_X2);
			case STAFFLV2:
				return GUIManager.GetString(GameEnum.StaffType.LEVEL2);
			case STAFFLV3:
				return GUIManager.GetString(GameEnum.StaffType.LEVEL3);
			case BARBAR:
				return GUIManager.GetString(GameEnum.StaffType.BARBAR);
			case KING:
				return GUIManager.GetString(GameEnum.StaffType.KING);
			case XMAS:
				return GUIManager.GetString(GameEnum.StaffType.XMAS_TREE);
			case GRINNINGDRAGON:
				return GUIManager.GetString(GameEnum.StaffType.GRINNINGDRAGON_STAFF);
			// A code outside 0 to 7 gives an empty name instead of an error.
			default: 
				return string.Empty;
		}
	}
	
}
