/*
 * Unity update phase a tween can run in; ITweenService defaults to UPDATE.
 */
namespace Albeza
{
    public enum UpdateTimeType
    {
        UPDATE,
        FIXED_UPDATE,
        LATE_UPDATE,
        GUI
    }
}
