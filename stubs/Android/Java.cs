// Stand-in for Mono.Android's Java.* bindings: the Java object base, reflection on hidden methods, the default locale.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object.</summary>
    public class Object
    {
        /// <summary>The object's class, as Java's getClass().</summary>
        public Class Class => new Class(GetType());
    }

    /// <summary>A Java class. Its methods are the .NET methods that carry the Java name in [Register].</summary>
    public sealed class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type)
        {
            _type = type;
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            int count = parameterTypes?.Length ?? 0;
            MethodInfo method = _type
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttribute<global::Android.Runtime.RegisterAttribute>()?.Name == name
                    && m.GetParameters().Length == count);
            if (method == null)
            {
                throw new NoSuchMethodException(_type.Name + "." + name);
            }
            return new Reflect.Method(method);
        }
    }

    public class NoSuchMethodException : global::System.Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }

    /// <summary>A .NET value handed to Java code (a string, a boolean).</summary>
    internal sealed class Boxed : Object
    {
        public readonly object Value;

        public Boxed(object value)
        {
            Value = value;
        }

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public Object Invoke(Object receiver, params Object[] args)
        {
            object result = _method.Invoke(receiver, args);
            return result == null ? null : result as Object ?? new Boxed(result);
        }
    }
}

namespace Java.Util
{
    /// <summary>The phone's language and region: the machine's culture (LANG), en_US when it has none.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo _culture;

        private Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        internal static CultureInfo DeviceCulture =>
            string.IsNullOrEmpty(CultureInfo.InstalledUICulture.Name) ? new CultureInfo("en-US") : CultureInfo.InstalledUICulture;

        public static Locale Default => new Locale(DeviceCulture);

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country => _culture.IsNeutralCulture ? string.Empty : new RegionInfo(_culture.Name).TwoLetterISORegionName;

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
