/*
 * Holds the molecule renderer's three user options as undoable document properties, so changes
 * join the document's undo history and are saved with it. The options are highlights on or off, a
 * transparent background and the default highlight color. New instances start from fixed defaults,
 * and the deserialization constructor restores each saved property or falls back to its default
 * when the data lacks it. A change to any of the three re-renders, and GetModelKey condenses the
 * three values into a JSON string that the factory uses as its model key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Persistence;
using Newtonsoft.Json;

namespace Seltezo.Renderers
{
    [Serializable]
    [PersistenceVersion(1,0)]
    public class MoleculeRendererSettings : CustomValueRendererSettings
    {
        public class PropertyNames : CustomValueRendererSettings.PropertyNames
        {
            public static readonly Spotfire.Dxp.Framework.DocumentModel.PropertyName ShowHighLights = CreatePropertyName("ShowHighLights");
            public static readonly Spotfire.Dxp.Framework.DocumentModel.PropertyName TransparentBackground = CreatePropertyName("TransparentBackground");
            public static readonly Spotfire.Dxp.Framework.DocumentModel.PropertyName DefaultColorAsArgb = CreatePropertyName("DefaultColorAsArgb");
        }

        /// <summary>
        /// Blue at alpha 127, stored as the ARGB int 0x7F0000FF = 2130706687.
        /// </summary>
        private static readonly Color DefaultColorValue = Color.FromArgb(127, Color.Blue);

        private static readonly bool DefaultTransparentBackground = true;
        private static readonly bool DefaultShowHighlights = true;

        public bool ShowHighLights
        {
            get => _showHighlights.Value;
            set => _showHighlights.Value = value;
        }

        public bool TransparentBackground
        {
            get => _transparentBackground.Value;
            set => _transparentBackground.Value = value;
        }

        public int DefaultColorAsArgb
        {
            get => _defaultColorAsArgb.Value;
            set => _defaultColorAsArgb.Value = value;
        }

        /// <summary>
        /// A view over DefaultColorAsArgb, so the Color and the packed int never disagree.
        /// </summary>
        public Color DefaultColor
        {
            get => Color.FromArgb(DefaultColorAsArgb);
            set => DefaultColorAsArgb = value.ToArgb();
        }
        
        private readonly UndoableProperty<bool> _showHighlights;
        private readonly UndoableProperty<bool> _transparentBackground;
        private readonly UndoableProperty<int> _defaultColorAsArgb;

        public MoleculeRendererSettings() 
        { 
            CreateProperty(PropertyNames.DefaultColorAsArgb, out _defaultColorAsArgb, DefaultColorValue.ToArgb());
            CreateProperty(PropertyNames.TransparentBackground, out _transparentBackground, DefaultTransparentBackground);
            CreateProperty(PropertyNames.ShowHighLights, out _showHighlights, DefaultShowHighlights);
        }

        /// <summary>
        /// The base class restores its own state first. The entry names in the serialized data are
        /// then collected, so that any of the three properties absent from the data is created with
        /// its default instead of being deserialized.
        /// </summary>
        public MoleculeRendererSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            var deserializedFields = new List<string>();
            foreach (var entry in info)
            {
                deserializedFields.Add(entry.Name);
            }//used to handle missing fields
            if (deserializedFields.Contains("ShowHighLights"))
            {
                DeserializeProperty(info, context, PropertyNames.ShowHighLights, out _showHighlights);
            }
            else
            {
                CreateProperty(PropertyNames.ShowHighLights, out _showHighlights, DefaultShowHighlights);
            }

            if (deserializedFields.Contains("TransparentBackground"))
            {
                DeserializeProperty(info, context, PropertyNames.TransparentBackground, out _transparentBackground);
            }
            else
            {
                CreateProperty(PropertyNames.TransparentBackground, out _transparentBackground, DefaultTransparentBackground);
            }

            if (deserializedFields.Contains("DefaultColorAsArgb"))
            {
                DeserializeProperty(info, context, PropertyNames.DefaultColorAsArgb, out _defaultColorAsArgb);
            }
            else
            {
                CreateProperty(PropertyNames.DefaultColorAsArgb, out _defaultColorAsArgb, DefaultColorValue.ToArgb());
            }
        }

        /// <summary>
        /// Writes all three properties after the base state so the deserialization constructor can
        /// find them.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context,_showHighlights);
            SerializeProperty(info, context,_transparentBackground);
            SerializeProperty(info, context,_defaultColorAsArgb);
        }

        /// <summary>
        /// Any change to one of the three properties re-renders cells that use these settings.
        /// </summary>
        protected override Trigger GetRenderTriggerCore()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this, PropertyNames.ShowHighLights),
                Trigger.CreatePropertyTrigger(this, PropertyNames.TransparentBackground),
                Trigger.CreatePropertyTrigger(this, PropertyNames.DefaultColorAsArgb));
        }

        /// <summary>
        /// Equal settings give equal strings, so renderers can be shared between them. For example,
        /// the defaults give
        /// {"ShowHighLights":true,"TransparentBackground":true,"DefaultColorAsArgb":2130706687}.
        /// </summary>
        public string GetModelKey()
        {
            var obj = new Dictionary<string, object>
            {
                {"ShowHighLights", ShowHighLights},
                {"TransparentBackground", TransparentBackground},
                {"DefaultColorAsArgb", DefaultColorAsArgb}
            };
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }
    }
}
