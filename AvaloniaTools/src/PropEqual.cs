/*
 * Compares every public property of this object's runtime type, read from both objects, by its
 * ToString text, returning false at the first mismatch.
 */
using System.Reflection;

namespace AvaloniaTools
{
    public class PropEqual
    {
        public bool Equals(PropEqual Compare)
        {
            foreach (PropertyInfo PropertyInfo in this.GetType().GetProperties())
            {
                if (!PropertyInfo.GetValue(this).ToString().Equals(PropertyInfo.GetValue(Compare).ToString()))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
