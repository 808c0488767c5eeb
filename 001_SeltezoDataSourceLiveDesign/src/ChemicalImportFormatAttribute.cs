/*
 * Marks a property with a chemical import format name, exposed through Name.
 */
using System;

namespace Seltezo.DataSource.LiveDesign
{
	[AttributeUsage(AttributeTargets.Property)]
	public class ChemicalImportFormatAttribute : Attribute
	{
		public ChemicalImportFormatAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
