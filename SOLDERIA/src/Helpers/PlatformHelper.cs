/*
 * Static helpers and extension methods shared across the app: flushing the WPF dispatcher queue,
 * checking numeric types and parses, cloning lists of ICloneable items, naming callers from the
 * stack and creating a type's default value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
namespace SOLDERIA.Helpers
{
    // helper methods - for commonly used fns.
    public static class PlatformHelper
    {
        public static void DoEvents()
        {
            // Blocks until the dispatcher runs an empty action at Background priority, so work
            // queued at higher priority, such as layout and rendering, is processed first.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }
        public static bool IsNumeric(this object candidate)
        {
            // Checks the runtime type only: a boxed int is numeric, but the string "5" and null
            // are not.
            return candidate is sbyte
             || candidate is byte
             || candidate is short
             || candidate is ushort
             || candidate is int
             || candidate is uint
             || candidate is long
             || candidate is ulong
             || candidate is float
             || candidate is double
             || candidate is decimal;
        }

        public static bool CanBeNumeric(this string candidate)
        {
            decimal myDec;
            // TryParse reads separators according to the current thread's culture.
            return decimal.TryParse(candidate, out myDec);
        }

        public static bool CanBeNumeric(this object candidate)
        {
            decimal myDec;
            return decimal.TryParse(candidate.ToString(), out myDec);
        }

        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            // Returns a new List holding each item's Clone result; how deep each copy goes depends
            // on the item's Clone.
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        public static string GetLastMethodName(int steps = 1)
        {
            // With steps = 1, this names the method that called GetLastMethodName; larger values
            // walk further up the stack.
            StackFrame callerFrame = new StackFrame(steps);
            var methodInfo = callerFrame.GetMethod();
            return methodInfo.Name + " from " + methodInfo.DeclaringType.Name;
        }

        public static string GetFullCallerList()
        {
            StackTrace CallStack = new StackTrace();
            var returnString = "";
            foreach (var frame in CallStack.GetFrames())
            {
                MethodBase mb = frame.GetMethod();
                returnString += (mb.Name + " from " + mb.DeclaringType.Name) + Environment.NewLine;
            }

            return returnString;
        }

        public static object GetDefaultValue(this Type t)
        {
            // Value types get a new default instance, for example 0 for int and false for bool;
            // reference types get null.
            if (t.IsValueType)
                return Activator.CreateInstance(t);

            return null;
        }
    }
}
