/*
 * Marks a field as shown only when another field, named by fieldName, holds the given text or
 * true/false value. Both kinds of value are kept for whoever reads the condition.
 */
using System;
using UnityEngine;

namespace ixbeVan
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class ShownWhenAttribute : PropertyAttribute
    {
        public readonly string fieldName;
        public readonly string stringValue;
        public readonly bool boolValue;

        public ShownWhenAttribute(string fieldName, string stringValue)
        {
            this.fieldName = fieldName;
            this.stringValue = stringValue;
        }

        public ShownWhenAttribute(string fieldName, bool boolValue)
        {
            this.fieldName = fieldName;
            this.boolValue = boolValue;
        }
    }
}
