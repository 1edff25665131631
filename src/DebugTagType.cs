/// <summary>
/// Tags of AlbezaDebug's logs; each tag has its own debug settings, NONE the default ones.
/// </summary>
public enum DebugTagType
{
    NONE,
    AUDIO_MANAGER,
    AXIS_FORM,
    CARD,
    CARD_VIEW,
    COMPETE_INFO_CARD,
    COMPETE_TEST_INTERFACE,
    DATA_TESTS,
    DB_REFRESH,
    FINGER_GESTURE,
    FRONTVIEW,
    GENERIC_CANVAS,
    HINT,
    LOGIN,
    PORTFOLIO_VIEWER,
    PRELOAD,
    SANDBOX,
    SIMPLE_CARD,
    STATS_PAGE,
    STRATEGY,
    TEXT_FIELD_CONTROLLERT,
    VIEW
}
