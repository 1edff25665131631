/// <summary>
/// Where business object data comes from: value objects of the local database (learn and simulate)
/// or pages sent by the server (compete). The other names are older names of VALUE_OBJECT that
/// callers still use.
/// </summary>
public enum DataContainerType
{
    VALUE_OBJECT,
    PAGE_DATA,
    VO = VALUE_OBJECT,
    BACK = VALUE_OBJECT,
    BACK_END_DATA = VALUE_OBJECT,
    SERIALIZED_DATA = VALUE_OBJECT,
    SERIALIZABLE_VO = VALUE_OBJECT,
    VOLATILE_DATA = VALUE_OBJECT
}
