namespace ProSightPC.Shared
{
    /// <summary>
    /// The provider PufConvertUtility reads modification groups from when it writes search results.
    /// </summary>
    public interface IPtmGroupProvider
    {
    }
}
