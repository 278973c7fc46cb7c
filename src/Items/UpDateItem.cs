/*
 * Holds a change flag, a DifferenceType, a count and a list of items, with a ToString that prints
 * the scalar properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using calvaVan.Common;

namespace calvaVan.Items
{
    public class UpDateItem<T>
    {
        public bool IsChanged { get; set; }

        public DifferenceType Type { get; set; }

        public int Count { get; set; }

        public List<T> Items { get; set; } = new List<T>();

        public UpDateItem()
        {

        }

        public override string ToString()
        {
            // Lists each property Reflect.GetProperties returns for public instance members,
            // except Items, as "Name => value", joined by commas.
            return string.Join(", ", Reflect.GetProperties(this, BindingFlags.Instance | BindingFlags.Public).Where(p => p.Name != "Items")
                .Select(p => string.Format("{0} => {1}", p.Name, p.GetValue(this))));
        }
    }
}
