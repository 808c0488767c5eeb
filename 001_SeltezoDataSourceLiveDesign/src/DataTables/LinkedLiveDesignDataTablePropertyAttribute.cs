/*
 * Attribute applied to properties that records the string name passed to its constructor and
 * exposes it through Name.
 */
using System;

namespace Seltezo.DataSource.LiveDesign.DataTables
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LinkedLiveDesignDataTablePropertyAttribute : Attribute
    {
        public string Name { get; }

        public LinkedLiveDesignDataTablePropertyAttribute(string linkedLiveDesignDataTablePropertyName)
        {
            Name = linkedLiveDesignDataTablePropertyName;
        }
    }
}
