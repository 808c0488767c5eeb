/*
 * Picks the column generators to run from the output options, through one lazily created shared
 * factory. Generators are added in a fixed order (server image, molfile, PNG, SMILES, InChI), so
 * the columns follow that order whenever several flags are set. With no flag set, the list is
 * empty.
 */
using System.Collections.Generic;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public class ColumnGeneratorFactory
	{
		private static ColumnGeneratorFactory _instance;
		private static object _lock = new object();

		public static ColumnGeneratorFactory Instance
		{
			get
			{
				// Creation happens under the lock, so concurrent first callers share a single
				// instance.
				lock (_lock)
				{
					if (_instance == null)
					{
						_instance = new ColumnGeneratorFactory();
					}
				}

				return _instance;
			}

		}

		public List<IColumnGeneratorFromRDKit> GetColumnGenerators(LiveDesignSbdfWriterOutputArgDto outputArgDto)
		{
			List<IColumnGeneratorFromRDKit> generators = new List<IColumnGeneratorFromRDKit>();
			if (outputArgDto.GenerateLiveDesignImage)
			{
				generators.Add(new LiveReportImageColumnGeneratorFromRdkit(outputArgDto));
			}

			if (outputArgDto.GenerateMolFile)
			{
				generators.Add(new MolFileColumnGeneratorFromRdKit());
			}

			if (outputArgDto.GeneratePng)
			{
				generators.Add(new PNGColumnGeneratorFromRDKit());
			}

			if (outputArgDto.GenerateSmiles)
			{
				generators.Add(new SmilesColumnGeneratorFromRDKit());
			}

			if (outputArgDto.GenerateInChi)
			{
				generators.Add(new InChiColumnGeneratorFromRDKit());
			}
			return generators;
		}
	}
}
