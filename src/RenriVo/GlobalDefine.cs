namespace RenriVo
{
    /// <summary>
    /// Constants shared across the program.
    /// </summary>
    public static class GlobalDefine
    {
        public static class Time
        {
            public const long MS_IN_MINUTE = 60L * 1000L;
        }
    }
}
