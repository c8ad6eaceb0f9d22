/*
 * Looks up an integer resource id by name, using reflection over a type's public fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FenvoVex.Droid.Renderers.Utils
{
    internal static class ResourceManagerEx
    {
        internal static int IdFromTitle(string title, Type type)
        {
            // The directory and extension are dropped, so "icons/home.png" becomes "home".
            string propertyName = Path.GetFileNameWithoutExtension(title);

            return GetId(type, propertyName);
        }
        private static int GetId(Type type, string propertyName)
        {
            FieldInfo item = type
                             .GetFields()
                             .Select(p => p)
                             .FirstOrDefault(p => p.Name == propertyName);
            // The name match is exact and case-sensitive. When no field matches, the result is 0.
            if (item != null)
            {
                return (int)item.GetValue(type);
            }
            else
            {
                return 0;
            }
        }
    }
}
