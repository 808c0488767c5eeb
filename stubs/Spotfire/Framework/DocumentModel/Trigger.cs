// Stands in for the host API: a trigger names the document node properties whose change makes the
// host act again (for a value renderer: render again).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spotfire.Dxp.Framework.DocumentModel
{
    public sealed class Trigger
    {
        private Trigger(IEnumerable<Tuple<DocumentNode, PropertyName>> properties)
        {
            Properties = properties.ToList();
        }

        internal IList<Tuple<DocumentNode, PropertyName>> Properties { get; }

        public static Trigger CreatePropertyTrigger(DocumentNode node, PropertyName name)
        {
            return new Trigger(new[] { Tuple.Create(node, name) });
        }

        public static Trigger CreateCompositeTrigger(params Trigger[] triggers)
        {
            return new Trigger(triggers.SelectMany(t => t.Properties));
        }
    }
}
