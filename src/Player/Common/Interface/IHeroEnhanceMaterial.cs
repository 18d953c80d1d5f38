namespace Player.Common.Interface
{
    /// <summary>
    /// 영웅 및 장비의 강화에 사용하는 재료(경험치석, 경험치 보호석 등)의 속성 및 값을 직접적으로 사용하는 대신 인터페이스를 통해 사용한다.
    /// </summary>
    public interface IHeroEnhanceMaterial
    {
        /// <summary>
        /// 강화하려는 성급에 맞는 재료 값을 리턴한다.
        /// </summary>
        /// <returns>>강화하려는 성급에 맞는 재료 값</returns>
        int GetHeroEnhanceMaterialValue(int enhanceTargetGrade);
    }
}
