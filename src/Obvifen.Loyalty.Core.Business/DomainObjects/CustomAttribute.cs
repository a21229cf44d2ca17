/*
 * Plain data holder: a name string and the IsClientInvoiceFilter flag, each a read-write property
 * over its private field, unchecked, starting as null and false.
 */
namespace Obvifen.Loyalty.Core.Business.DomainObjects.ProgramConfiguration
{
    /// <summary>
    /// A custom attribute set up for a program.
    /// </summary>
    public class CustomAttribute
    {
        private string customAttributeName;
        private bool isClientInvoiceFilter;

        public string CustomAttributeName
        {
            get { return customAttributeName; }
            set { customAttributeName = value; }
        }

        public bool IsClientInvoiceFilter
        {
            get { return isClientInvoiceFilter; }
            set { isClientInvoiceFilter = value; }
        }
    }
}
