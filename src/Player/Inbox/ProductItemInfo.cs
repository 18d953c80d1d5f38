/*
 * Plain public data for one product item, where itemCount starts at 1 and every other field starts
 * at its type default.
 */
using UnityEngine;

namespace Player.Inbox
{
	public class ProductItemInfo
	{
		#region Variables
		public InboxItemType inboxItemType;
		public string tid;
		public int itemCount = 1;
		public long period;
		public int startLevel;
		public int needLevel;
		public int gt;
		public int totalCnt;
		public int transcend;
		#endregion Variables
	}
}
