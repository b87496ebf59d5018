// Stand-in for the game's in-app purchase layer (IAPManager): billing is not rebuilt, every purchase is answered unpaid;
// only a test may switch it to answer paid (TestAnswerPaid).
using UnityEngine;

public enum eIAPReturnCode
{
	SUCCESS,
	CANCELLED,
	FAILED
}

public class IAPItem
{
	public string m_ProductID;
}

public class IAPManager
{
	public delegate void PurchaseCompleted(bool bSuccess, IAPItem PurchasedItem, eIAPReturnCode ErrorCode);

	public static PurchaseCompleted DelegatePurchaseCompleted;

	// Set by tests only.
	public static bool TestAnswerPaid;

	private static IAPManager m_Instance;

	public static IAPManager instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new IAPManager();
			}
			return m_Instance;
		}
	}

	public void PurchaseProduct(string productId)
	{
		bool bPaid = TestAnswerPaid;
		EngineHost.Print("store: purchase " + productId + (bPaid ? " -> paid" : " -> not paid"));
		IAPItem item = new IAPItem();
		item.m_ProductID = productId;
		if (DelegatePurchaseCompleted != null)
		{
			DelegatePurchaseCompleted(bPaid, item, bPaid ? eIAPReturnCode.SUCCESS : eIAPReturnCode.CANCELLED);
		}
	}
}
