/*
 * Purchase contract with one operation, which checks product fulfillment.
 */
using UnityEngine;

namespace OwnPlugin.IAP
{
    public interface IIAP{
		
		void CheckProductFulfillment();
    }
}
