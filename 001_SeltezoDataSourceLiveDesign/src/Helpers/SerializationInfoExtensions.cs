/*
 * Adds a SerializationInfo extension that reports whether a named entry holds a non-null value of
 * the expected type, returning false and logging a warning when reading it throws.
 */
using System;
using System.Runtime.Serialization;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
	public static class SerializationInfoExtensions
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SerializationInfoExtensions));

		public static bool HasSerializationInfo(this SerializationInfo info, string infoName, Type expectedType)
		{
			try
			{
				return info.GetValue(infoName, expectedType) != null;
			}
			catch (Exception ex)
			{
				Logger.Warn($@"Current serialization info has no value named {infoName}", ex);
			}

			return false;
		}
	}
}
