// Stand-in for the Google (AdWords) conversion tracking plug-in (outside SDK): a tracker that is
// not rebuilt. It records nothing and sends nothing.
public static class GoogleConversionTracking
{
    public static void reportWithConversionId(string conversionId, string value) { }
}
