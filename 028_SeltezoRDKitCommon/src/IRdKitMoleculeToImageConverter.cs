using System;
using Seltezo.Framework.Workers.Isolated;

namespace Seltezo.RDKit.Common
{
	/// <summary>
	/// Convert molecule in a given format into an image based format (svg,png)
	/// </summary>
	public interface IRdKitMoleculeToImageConverter : ICrossDomainWorker, IDisposable
	{
		#region SMILES

		/// <summary>
		/// A null options argument is allowed by the signature.
		/// </summary>
		string FromSmilesToSvg(string moleculeInSmilesFormat, ConverterOption options = null);

		#endregion

		#region InChi

		string FromInChiToSvg(string moleculeInInChiFormat, ConverterOption options = null);

		#endregion

		#region Mol Format

		/// <summary>
		/// HILITE collections in the mol block can be read through MolBlockMetadata.
		/// </summary>
		string FromMolToSvg(string moleculeInMolBlockFormat, ConverterOption options = null);
		#endregion

		#region PNG

		/// <summary>
		/// Convert a molecule from Mol format into an image in PNG format (Alpha channel is set to transparent by default)
		/// </summary>
		/// <param name="moleculeInMolBlockFormat"></param>
		string FromMolToPng(string moleculeInMolBlockFormat, ConverterOption options = null);

		/// <summary>
		/// Convert a molecule from SMILES format into an image in PNG format (Alpha channel is set to transparent by default)
		/// </summary>
		/// <param name="moleculeInSmilesFormat"></param>
		string FromSmilesToPng(string moleculeInSmilesFormat, ConverterOption options = null);

		/// <summary>
		/// Convert a molecule from InCHi format into an image in PNG format (Alpha channel is set to transparent by default)
		/// </summary>
		/// <param name="moleculeInInchiFormat"></param>
		string FromInChiToPng(string moleculeInInchiFormat, ConverterOption options = null);
		#endregion

		#region Helm

		/// <summary>
		/// Convert Helm molecule into Svg format by conserving glyph images when they exist in butler classes
		/// </summary>
		/// <param name="moleculeInHELMFormat"></param>
		string FromHelmToSvg(string moleculeInHELMFormat, ConverterOption options = null);

		/// <summary>
		/// Convert Helm molecule into Png format by conserving glyph images when they exist in butler classes
		/// </summary>
		/// <param name="moleculeInHELMFormat"></param>
		string FromHelmToPng(string moleculeInHELMFormat, ConverterOption options = null);

		#endregion
	}
}
