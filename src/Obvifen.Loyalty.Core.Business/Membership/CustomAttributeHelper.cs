using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obvifen.MLM.Vault.Core.Business.Membership;
using System.Xml;
using System.Web;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;
using Obvifen.Loyalty.Core.Business.DomainObjects.ProgramConfiguration;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    /// <summary>
    /// Applies a name/value dictionary to the session account and its current customer. Keys that
    /// match Account properties are applied first, then keys that match Customer properties, and
    /// any keys left over are written as custom attribute XML elements.
    /// </summary>
    public class CustomAttributeHelper
    {
        /// <summary>
        /// Gets the stored procedure for getting the custom attributes of a user's program.
        /// </summary>
        private static string SP_GETCUSTOMATTRIBUTESBYUSERNAME
        {
            get { return "GetCustomAttributesByUserName"; }
        }

        Account account;
        Obvifen.MLM.Vault.Core.Business.Membership.Customer customer;
        readonly Dictionary<string, string> newValues;

        List<PropertyInfo> accountProperties;
        List<PropertyInfo> customerProperties;

        /// <summary>
        /// Private empty default constructor forcing developers to use the dictionary so we can do dynamic assignments rather then hard values
        /// </summary>
        private CustomAttributeHelper() { }

        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="newVaules">collection of propertie name/value pairs to be Updated/Inserted as necessary</param>
        public CustomAttributeHelper(Dictionary<string, string> newVaules)
        {
            // The dictionary is kept by reference and used keys are removed from it during
            // SaveValues, so the caller's dictionary is changed.
            newValues = newVaules;
            // Requires a current HTTP session holding an Account under "Account". Its current
            // customer is read right away.
            account = (Account)HttpContext.Current.Session["Account"];
            customer = account.CurrentCustomer;
            GetPropertyInfo();
        }
        /// <summary>
        /// Retrieves properties from both account and customer and saves them into accessible properties
        /// </summary>
        private void GetPropertyInfo()
        {
            //get type and properties for both Customer and Account
            accountProperties = typeof(Account).GetProperties().ToList();
            customerProperties = typeof(Obvifen.MLM.Vault.Core.Business.Membership.Customer).GetProperties().ToList();
        }
        /// <summary>
        /// Kicks off everything to populate account and customer objects but ONLY saves the account. that should chain save the customer properly
        /// </summary>
        public bool SaveValues()
        {
            bool retValue;
            try
            {
                //set the properties of the objects off the dictionary
                SetAccountPropertyValues();
                SetCustomerPropertyValues();

                //set any extra non-property names into the custom attributes
                SetCustomAttributesOnAccount();

                //now save the object, the customer object will chain save and we need just to save the original account object
                account.CurrentCustomer = customer;
                account.Save();
                retValue = true;
            }
            catch (Exception)
            {
                // Any failure, including a bad property value or a failed save, gives false.
                // Values already set on the in-memory objects are not rolled back.
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Sets any non-property names into the custom attributes object on the account Handles update or Insert as necessary
        /// </summary>
        private void SetCustomAttributesOnAccount()
        {
            // With no root node, the leftover values are not stored anywhere.
            if (account.CustomAttributes.ChildNodes.Count == 0) return;

            //add/update any value that is not a property into the custom attributes collection.
            foreach (var newValue in newValues)
            {
                bool found = false;
                // Every child element with the matching name is updated, not just the first. Names
                // are compared case-sensitively.
                for (int i = 0; i < account.CustomAttributes.ChildNodes[0].ChildNodes.Count; i++)
                {
                    //check to see if node already exists, if so update its value as necessary
                    if (account.CustomAttributes.ChildNodes[0].ChildNodes[i].Name == newValue.Key)
                    {
                        account.CustomAttributes.ChildNodes[0].ChildNodes[i].InnerText = newValue.Value;
                        found = true;
                    }
                }
                if (!found) //create a node and save the value into it.
                {
                    // The key becomes the element name, so a key that is not a valid XML name
                    // throws and SaveValues returns false.
                    XmlNode xmlElementTemp = account.CustomAttributes.CreateNode(System.Xml.XmlNodeType.Element, newValue.Key, null);
                    xmlElementTemp.InnerText = newValue.Value;
                    account.CustomAttributes.ChildNodes[0].AppendChild(xmlElementTemp);
                }
            }
        }
        /// <summary>
        /// Attempts to update account objects properties with the appropriate values from the dictionary
        /// </summary>
        private void SetAccountPropertyValues()
        {
            var tempValues = new Dictionary<string, string>();
            foreach (var propertyInfo in accountProperties)
            {
                foreach (var update in newValues)
                {
                    // This is an exact, case-sensitive match, even though SetPropertyValue itself
                    // ignores case.
                    if (propertyInfo.Name == update.Key)
                    {
                        SetPropertyValue(ref account, propertyInfo.Name, update.Value);
                        tempValues.Add(update.Key, update.Value);
                    }
                }
            }
            // Removal happens after the loops because changing newValues while enumerating it
            // would throw.
            CleanUpNewValues(tempValues);
        }
        /// <summary>
        /// Attempts to update Customer objects properties with the appropriate values from the dictionary
        /// </summary>
        private void SetCustomerPropertyValues()
        {
            var tempValues = new Dictionary<string, string>();
            foreach (var propertyInfo in customerProperties)
            {
                foreach (var update in newValues)
                {
                    if (propertyInfo.Name == update.Key)
                    {
                        SetPropertyValue(ref customer, propertyInfo.Name, update.Value);
                        tempValues.Add(update.Key, update.Value);
                    }
                }
            }
            CleanUpNewValues(tempValues);
        }
        /// <summary>
        /// Post processing that removes any values that have already been used from the actual dictionary to as to not send them again.
        /// </summary>
        /// <param name="tempValues">Dictionary of values that need to be removed</param>
        private void CleanUpNewValues(Dictionary<string, string> tempValues)
        {
            foreach (var remove in tempValues)
            {
                newValues.Remove(remove.Key);
            }
        }
        /// <summary>
        /// Utility method to set a properties value via reflection
        /// </summary>
        /// <typeparam name="T">type determined by calling object</typeparam>
        /// <param name="obj">object updated internally</param>
        /// <param name="propertyName">name of property in combination with type can determine which property to set</param>
        /// <param name="value">value to assign to property</param>
        private static void SetPropertyValue<T>(ref T obj, string propertyName, Object value) where T : class
        {
            // A null object is skipped silently.
            if (obj == null) return;

            Type objType = obj.GetType();
            PropertyInfo pInfo = objType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            // The value is passed as given. SetValue does not convert it, so a string sent to a
            // non-string property throws.
            pInfo.SetValue(obj, value, null);
        }
    
        /// <summary>
        /// Gets the custom attributes set up for the program of the user's account.
        /// </summary>
        /// <param name="userName">The user name of the customer</param>
        public static List<CustomAttribute> GetCustomAttributeList(string userName)
        {
            string routine = "";
            var customAttributes = new List<CustomAttribute>();

            try
            {
                routine = "Adding parameters";
                var parameters = new System.Collections.ArrayList();
                parameters.Add(new SqlAccessor.Parameter("@UserName", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, userName, 50));

                routine = "Retrieving custom attributes";
                // The reader is disposed by the using block. Each row becomes one CustomAttribute,
                // and no rows gives an empty list.
                using (var reader = new SqlAccessor().RunSPReturnDataReader(SP_GETCUSTOMATTRIBUTESBYUSERNAME, ref parameters))
                {
                    while (reader.Read())
                    {
                        var customAttribute = new CustomAttribute();
                        customAttribute.CustomAttributeName = SqlAccessor.GetStringValue(reader, "CustomAttributeName");
                        customAttribute.IsClientInvoiceFilter = SqlAccessor.GetBoolValue(reader, "IsClientInvoiceFilter");
                        customAttributes.Add(customAttribute);
                    }
                }
            }
            catch (Exception caught)
            {
                // Failures are rethrown with the user name and the step that was running.
                throw new VaultException(caught, userName, routine);
            }
            return customAttributes;
        }
    }
}
