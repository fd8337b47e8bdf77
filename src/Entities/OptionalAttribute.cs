/*
 * Attribute on map-constructor parameters that supplies the value used when a map omits that
 * parameter.
 */
using System;

namespace Shipwreck.Entities
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class OptionalAttribute : Attribute
    {
        public object DefaultValue { get; private set; }
        public OptionalAttribute(object defaultValue)
        {
            this.DefaultValue = defaultValue;
        }
    }
}
