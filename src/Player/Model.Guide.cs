using Beebyte.Obfuscator;

namespace Player
{
	namespace Guide
	{
		/// <summary>
		/// The closing note says reordering these members causes problems. CONTINUOUS is 0 and ONCE
		/// is 1.
		/// </summary>
		[Skip]
		public enum GuideType
		{
			CONTINUOUS,
			ONCE
		} //이 순서는 문제 발생되니 변경하지마시오.
	}
}
