using System;
using System.Collections.Generic;
using System.Reflection;
using JsonFx.Json;

/// <summary>
/// Utility method for deep comparison of classes using reflection.
/// </summary>
public static class ReflectiveCompareExtension
{
    /// <summary>
    /// Specifies a difference between 2 values in the 2 objects passed to <see cref="ReflectiveCompareExtension.ReflectiveCompare&lt;T&gt;"/>
    /// </summary>
    public struct Variance
    {
        /// <summary>
        /// Creates a new instance of <see cref="Variance"/>
        /// </summary>
        /// <param name="member"><see cref="MemberInfo"/> representing the field or property.</param>
        /// <param name="value1">The value in the first object.</param>
        /// <param name="value2">The value in the second object.</param>
        public Variance(MemberInfo member, object value1, object value2)
        {
            this.Member = member;
            this.Value1 = value1;
            this.Value2 = value2;
        }

        /// <summary>
        /// <see cref="MemberInfo"/> representing the field or property.
        /// </summary>
        public readonly MemberInfo Member;

        /// <summary>
        /// The value in the first object.
        /// </summary>
        public readonly object Value1;

        /// <summary>
        /// The value in the second object.
        /// </summary>
        public readonly object Value2;

        /// <summary>
        /// Prints a friendly string of the <see cref="Variance"/> object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("{0} :: {1} | {2}", Member.Name, ToFancyString(Value1), ToFancyString(Value2));
        }
    }
    /// <summary>
    /// Deeply compare all fields and properties on 2 instances of an object using reflection.
    /// </summary>
    /// <typeparam name="T">Type of the object to compare.</typeparam>
    /// <param name="obj1">First object to compare.</param>
    /// <param name="obj2">Second object to compare.</param>
    /// <returns>List of <see cref="Variance"/> objects where differences were found.</returns>
    public static List<Variance> ReflectiveCompare<T>(this T obj1, T obj2)
    {
        List<Variance> variances = new List<Variance>();
        // Only public instance members are compared; static and non-public state is ignored.
        foreach (MemberInfo member in typeof(T).GetMembers(BindingFlags.Instance | BindingFlags.Public))
        {
            if (member.MemberType == MemberTypes.Field)
            {
                FieldInfo f = (FieldInfo)member;
                object val1 = f.GetValue(obj1);
                object val2 = f.GetValue(obj2);
                // The declared field type, not the runtime type, decides whether a null counts as
                // an empty collection.
                if (!AreEqual(f.FieldType, val1, val2))
                {
                    variances.Add(new Variance(f, val1, val2));
                }
            }
            else if (member.MemberType == MemberTypes.Property)
            {
                PropertyInfo p = (PropertyInfo)member;
                // Indexed properties are skipped because they cannot be read without an index
                // argument.
                if (p.CanRead //must be readable
                    && p.GetGetMethod().GetParameters().Length == 0) //skip indexed properties
                {
                    object val1 = p.GetValue(obj1, null);
                    object val2 = p.GetValue(obj2, null);
                    if (!AreEqual(p.PropertyType, val1, val2))
                    {
                        variances.Add(new Variance(p, val1, val2));
                    }
                }
            }
        }
        return variances;

    }
    /// <summary>
    /// Perform deep comparison based on type of objects.
    /// </summary>
    /// <param name="t">The type of the objects to compare.</param>
    /// <param name="val1">First object.</param>
    /// <param name="val2">Second object.</param>
    /// <returns>Wether or not the objects are equal.</returns>
    static bool AreEqual(Type t, object val1, object val2)
    {
        if (val1 == null && val2 == null) return true; //both null
        if (val1 == null || val2 == null) //one is null
        {

            // For these collection types a null and an empty instance compare equal, since a null
            // side counts as zero.
            if ((t.IsGenericType
                && (t.GetGenericTypeDefinition() == typeof(List<>)
                || t.GetGenericTypeDefinition() == typeof(HashSet<>)
                || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                || t == typeof(GenericKeyValueCollection)
            ) //usually null lists or hashsets with 0 count
            {
                // Only the counts are compared here; a null list against a list of three gives 0
                // vs 3 and reports a difference.
                var countProp = t.GetProperty("Count");
                int c1 = val1 == null ? 0 : (int)countProp.GetValue(val1, null);
                int c2 = val2 == null ? 0 : (int)countProp.GetValue(val2, null);
                return c1 == c2;

            }
            else //not a list or hashset
            {
                return false;
            }

        }

        // Equality is decided by comparing JSON text, so two values are equal exactly when they
        // serialize the same, which covers structs with no Equals override.
        string s1 = val1.ToFancyString();
        string s2 = val2.ToFancyString();
        // A trailing Z is dropped only when the strings already differ, so a value with the suffix
        // and one without it still compare equal.
        if (t == typeof(DateTime) && s1 != s2) //datetimes sometimes will have extra Z at the end because one method such as GetUtcNow may parse and reformat it but another may not ... ignore
        {
            s1 = s1.TrimEnd('Z');
            s2 = s2.TrimEnd('Z');
        }

        return s1 == s2; //workaround for custom structs without generated equality

    }

    /// <summary>
    /// Prints a friendly string of the object.
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static string ToFancyString(this object val)
    {
        // Null is printed as the word null instead of being handed to the serializer.
        if (val == null) return "null";
        return JsonWriter.Serialize(val);
    }
}
