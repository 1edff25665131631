// The business object kinds are one enum, nested in BusinessObject; callers outside its
// subclasses name it BusinessObjectType.
global using BusinessObjectType = Beltato.BusinessObject.BusinessObjectType;
