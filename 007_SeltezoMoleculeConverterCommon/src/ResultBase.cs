/*
 * Serializable success flag with error text. None is one shared instance, with IsOk false and no
 * message.
 */
using System;

namespace Seltezo.MoleculeConverter.Common
{
	[Serializable]
	public class ResultBase
	{
		public bool IsOk { get; set; }
		public string ErrorMessage { get; set; }

		public static readonly ResultBase None = new ResultBase();
	}
}
