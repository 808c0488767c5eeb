using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Persistence;

namespace Seltezo.DataSource.LiveDesign.Images
{
	/// <summary>
	/// Custom value renderer settings class.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	public class LiveDesignColumnImageRendererSettings : CustomValueRendererSettings
	{
		/// <summary>
		/// Holds names for properties.
		/// </summary>
		public new class PropertyNames : CustomValueRendererSettings.PropertyNames
		{
			public static readonly PropertyName LastLoginDate = CreatePropertyName("LastLoginDate");
		}

		private readonly UndoableProperty<DateTime> _lastLoginDate;
		public readonly string Id = Guid.NewGuid().ToString();

		//This file contains a property example that triggers a rendering when set.
		public LiveDesignColumnImageRendererSettings()
		{
			//Expose the properties and assign the default value.
			CreateProperty(PropertyNames.LastLoginDate, out _lastLoginDate, DateTime.Now);
		}

		//Required by con-/deserialization
		public LiveDesignColumnImageRendererSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
            // A new Id is made on deserialization as well, so reloaded settings never share a
            // cache key with earlier ones.
            Id = Guid.NewGuid().ToString();
            // Set LastLoginDate default value for compatibility with previous id
            List<string> infoProperties = new List<string>();
			foreach (var serializationEntry in info)
				infoProperties.Add(serializationEntry.Name);
			// Documents saved without LastLoginDate still load, and the value defaults to the
			// current time.
			if (infoProperties.Contains(nameof(LastLoginDate)))
				DeserializeProperty(info, context, PropertyNames.LastLoginDate, out _lastLoginDate);
			else
				CreateProperty(PropertyNames.LastLoginDate, out _lastLoginDate, DateTime.Now);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			//Must call the base method.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, _lastLoginDate);
		}

		/// <summary>
		/// This override is used to define one or more settings that should involve only an immediate rendering update. These UI-specific settings
		/// are typically not included in a Spotfire Document (*.dxp),
		/// therefore the renderer resulting from these settings is not cached, requiring the calculation of everything every time the UI is refreshed.
		/// Examples could be changing color, opacity or line width of a pie chart. 
		/// </summary>
		protected override Trigger GetRenderTriggerCore()
		{
			// Changing LastLoginDate forces the cells to be drawn again, for example so they
			// refetch after the credentials change.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.LastLoginDate);
		}

		public DateTime LastLoginDate
		{
			get { return _lastLoginDate.Value; }
			set { _lastLoginDate.Value = value; }
		}
	}
}
