/*
 * A marker attribute, carrying no data, placed on entity constructors that take map object values.
 */
namespace Shipwreck.Entities
{
    using System;

    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class MapConstructorAttribute : Attribute
    {
    }
}
