/*
 * Creates a new T and copies each dictionary entry whose key equals a public property name onto
 * that property as a string. Keys with no matching property are ignored, and properties with no
 * matching key keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WelriFen.Data
{
    public class Fun
    {
        public static T TransformMeToModel<T>(Dictionary<String, String> lem) where T : new()
        {
            T theObject = new T();
            foreach (PropertyInfo info in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            {
                string val;
                if (lem.TryGetValue(info.Name, out val))
                {
                    // SetValue passes a string, so a matching property of any other type throws
                    // ArgumentException.
                    info.SetValue(theObject, val);
                }
            }
            return theObject;
        }
    }
}
