/*
 * Hands out one lazily created instance through Service. The private constructor stops other code
 * from creating more, and the constructor's Initialize call has an empty body.
 */
#region Namespaces

#endregion

namespace ProSightAnnotator.Core;

public sealed class UtilityService
{
    private static UtilityService _service;

    private UtilityService()
    {
        Initialize();
    }

    private void Initialize()
    {
    }

    public static UtilityService Service
    {
        get
        {
            if (_service == null)
            {
                _service = new UtilityService();
            }

            return _service;
        }
    }
}
