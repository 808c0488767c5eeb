/*
 * Holds a protocol's identifying fields (name, path, GUID, icon, summary) nested under one Id
 * property.
 */
using System;

namespace Seltezo.DataFunctionCore.Pipeline
{
	public class PipelineRestProtocolInfo
	{
		public Id Id { get; set; }
	}

	public class Id
	{
		public string Name { get; set; }
		public string Path { get; set; }
		public string Guid { get; set; }
		public string Icon { get; set; }
		public string Summary { get; set; }
	}
}
