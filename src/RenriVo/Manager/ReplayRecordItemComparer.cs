using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Controller;
using RenriVo.GUI;
using UnityEngine;

namespace RenriVo.Manager
{
	/// <summary>
	/// Orders replay items by timeStamp for sorting.
	/// </summary>
	internal class ReplayRecordItemComparer : IComparer<ReplayRecordItem>
	{		
		public ReplayRecordItemComparer ()
		{
		}
		
		/// <summary>
		/// 리플레이 데이터를 정렬할 때 쓰이는 비교 메서드.
		/// 만약 타임 스탬프가 같다면 음수를 반환하도록 한다.
		/// 음수를 넘겨줘야 넣은 순서대로 정렬됨.
		/// </summary>
		/// <param name="item1">
		/// A <see cref="ReplayRecordItem"/>
		/// </param>
		/// <param name="item2">
		/// A <see cref="ReplayRecordItem"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public int Compare (ReplayRecordItem item1, ReplayRecordItem item2)
		{
			// Returning -1 for equal timestamps keeps the order the items were added in. It also
			// means Compare(a, a) is not 0, which a sort algorithm may not expect.
			if (item1.timeStamp == item2.timeStamp) {
				return -1;
			} else {
				return item1.timeStamp.CompareTo (item2.timeStamp);
			}
		}
	}
}
