/*
 * Lets sqlite-net's Indexed attribute be placed more than once on one property.
 */
using System;
using SQLite;

namespace TopDown
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class MultipleIndexedAttribute : IndexedAttribute
    {
        public MultipleIndexedAttribute() : base()
        {

        }
    }
}
