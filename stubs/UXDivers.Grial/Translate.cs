// Stand-in for Grial's Translate markup extension (UXDivers Grial UI kit).
// {grial:Translate Key} is the string named Key in the object that the application keeps as the
// resource "DefaultStringResources" (the app's generated AppResources class): its string property
// of that name, else its ResourceManager's string of that name. A key that is not found is shown
// as itself.
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Grial
{
    [ContentProperty(nameof(Key))]
    public class Translate : IMarkupExtension<string>
    {
        private const string StringResourcesKey = "DefaultStringResources";

        private const BindingFlags AnyProperty =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Key))
            {
                return "";
            }

            object strings = null;
            var application = Application.Current;
            if (application == null || !application.Resources.TryGetValue(StringResourcesKey, out strings) || strings == null)
            {
                return Key;
            }

            return Find(strings, Key) ?? Key;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        private static string Find(object strings, string key)
        {
            var manager = strings as ResourceManager;
            if (manager != null)
            {
                return manager.GetString(key);
            }

            var type = strings.GetType();
            var property = type.GetProperty(key, AnyProperty);
            if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
            {
                return (string)property.GetValue(IsStatic(property) ? null : strings);
            }

            var managerProperty = type.GetProperty("ResourceManager", AnyProperty);
            if (managerProperty != null && typeof(ResourceManager).IsAssignableFrom(managerProperty.PropertyType))
            {
                manager = (ResourceManager)managerProperty.GetValue(IsStatic(managerProperty) ? null : strings);
                if (manager != null)
                {
                    var cultureProperty = type.GetProperty("Culture", AnyProperty);
                    var culture = cultureProperty != null && cultureProperty.PropertyType == typeof(CultureInfo)
                        ? (CultureInfo)cultureProperty.GetValue(IsStatic(cultureProperty) ? null : strings)
                        : null;
                    return manager.GetString(key, culture);
                }
            }

            return null;
        }

        private static bool IsStatic(PropertyInfo property)
        {
            var getter = property.GetGetMethod(true);
            return getter != null && getter.IsStatic;
        }
    }
}
