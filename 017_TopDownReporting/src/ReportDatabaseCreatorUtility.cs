/*
 * Extension method: a confidence counts as global exactly when its GlobalQvalue is not null.
 */
namespace TopDown.Reporting;

public static class ReportDatabaseCreatorUtility
{
    public static bool IsGlobal(this IQualitativeConfidence confidence)
    {
        return confidence.GlobalQvalue != null;
    }
}
