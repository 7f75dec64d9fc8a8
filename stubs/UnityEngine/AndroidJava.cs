// Stand-in for UnityEngine (Unity engine): AndroidJavaClass, calling the public static methods of the .NET stand-in class
// whose full name is the Java class name
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaClass
    {
        readonly Type type;

        public AndroidJavaClass(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                type = a.GetType(className, false);
                if (type != null) break;
            }
            if (type == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args);
            if (result == null) return default(T);
            if (result is T t) return t;
            return (T)Convert.ChangeType(result, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        object Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            // Picks by name and argument count only, ignoring argument types; Unity finds the Java
            // method by a signature built from the argument types.
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no static method " + methodName + " with "
                    + args.Length + " arguments in " + type.FullName);
            try {
                return m.Invoke(null, args);
            } catch (TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
