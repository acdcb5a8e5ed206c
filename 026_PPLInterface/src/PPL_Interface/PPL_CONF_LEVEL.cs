/*
 * Rejection levels for peak selection; RespectAttribute.ConfidenceLevel maps percentages onto
 * these.
 */
namespace PPL_Interface
{
    public enum PPL_CONF_LEVEL
    {
        REJ_NONE, REJ_50PCT, REJ_68PCT, REJ_95PCT, REJ_99PCT
    };
}
