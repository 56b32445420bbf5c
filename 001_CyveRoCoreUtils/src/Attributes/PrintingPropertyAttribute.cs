/*
 * Marks a content property as one of the printing channel: the layout plug-in may read and write
 * only these.
 */
using System;

namespace CyveRo.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrintingPropertyAttribute : Attribute
    {
    }
}
