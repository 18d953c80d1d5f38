namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// Grade and level of one hero of a multi search opponent.
    /// </summary>
    public class MultiSearchHeroInfo
    {
        public int grade;
        public int level;
    }
}
