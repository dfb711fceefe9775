/*
 * Wraps CommunityToolkit's ObservableValidator so its protected ValidateProperty and
 * ValidateAllProperties can be called from outside, forwarding HasErrors and GetErrors to the
 * base's recorded errors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections;

namespace ValleVia.Helpers
{
    public class GPAValidatorHelper: ObservableValidator
    {
        public void DoValidateProperty(object value, string propertyName)
        {
            base.ValidateProperty(value, propertyName);
        }

        public void DoValidateAllProperties()
        {
            base.ValidateAllProperties();
        }

        public bool HasErrors => base.HasErrors;

        public IEnumerable GetErrors(string propertyName)
        {
            return base.GetErrors(propertyName);
        }
    }
}
