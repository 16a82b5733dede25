/*
 * Base view that reads one of its own fields by name through reflection and caches each value, so
 * later lookups for the same name skip the field scan.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace UserControlView
{
    public class UserControl : ContentView
    {
        private Dictionary<string, object> cache = new Dictionary<string, object>();

        public UserControl()
        {
            this.Padding = new Thickness(0, 0, 0, 0);
        }

        protected T FindByViewPrivate<T>(string name)
        {
            object obj;
            // A cached value is returned as it was first read, even if the field has since been
            // reassigned.
            if (cache.TryGetValue(name, out obj))
            {
                return (T)obj;
            }

            var field = this.GetType().GetRuntimeFields()
                .FirstOrDefault(f => f.Name == name);

            if (field == null)
            {
                throw new NullReferenceException(string.Format("Field {0} not found.", name));
            }

            var value = (T)field.GetValue(this);
            cache.Add(name, value);
            return value;
        }
    }
}
