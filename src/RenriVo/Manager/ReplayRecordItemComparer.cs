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
		/// 만약 타임 스탬프가 같다면 0을 반환하도록 한다.
		/// 타임 스탬프가 같은 항목끼리의 순서는 보장되지 않음.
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
			// Returning 0 for equal timestamps keeps the comparer consistent, so Compare(a, a) is 0
			// as a sort algorithm expects.
			if (item1.timeStamp == item2.timeStamp) {
				return 0;
			} else {
				return item1.timeStamp.CompareTo (item2.timeStamp);
			}
		}
	}
}
