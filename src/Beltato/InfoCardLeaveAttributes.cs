/*
 * Result an info card reports on closing: the analysed business object and whether the close was a
 * cancel.
 */
namespace Beltato
{
    public class InfoCardLeaveAttributes
    {
        public BusinessObject businessObject;
        public bool isCancel;
    }
}
