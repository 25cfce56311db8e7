/*
 * Carries a condition of another field's name plus a text or true/false value, handing both
 * unchanged to the base constructors.
 */
using System;
using UnityEngine;

namespace ixbeVan
{
    /// <summary>
    /// One field may carry several of these conditions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class EnabledWhenAttribute : ShownWhenAttribute
    {
        public EnabledWhenAttribute(string fieldName, string stringValue): base(fieldName, stringValue)
        {
        }

        public EnabledWhenAttribute(string fieldName, bool boolValue): base(fieldName, boolValue)
        {
        }
    }
}
