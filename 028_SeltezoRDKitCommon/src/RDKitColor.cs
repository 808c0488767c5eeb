/*
 * Holds a color as four channel fractions from 0.0 to 1.0 and converts to and from the packed ARGB
 * integers of System.Drawing. Every property setter rejects values outside that range with an
 * ArgumentException.
 */
using System;
using System.Drawing;

namespace Seltezo.RDKit.Common
{
	public class RDKitColor
	{
		private double _r;
		private double _g;
		private double _b;
		private double _a;

		/// <summary>
		/// Leaves every channel at 0.0, alpha included, so the result is fully transparent black.
		/// </summary>
		public RDKitColor()
		{
		}

		public RDKitColor(double r, double g, double b, double a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		private static double ConvertToRdkitComponentValue(int colorComponentValue)
		{
			if (colorComponentValue < 0 || colorComponentValue > 255) throw new ArgumentException("A Color component value is always between 0 and 255");
			return colorComponentValue / 255.0;
		}

		private static int ConvertFromRdkitComponentValue(double rdkitColorComponentValue)
		{
			if (rdkitColorComponentValue < 0.0 || rdkitColorComponentValue > 1.0) throw new ArgumentException("A RDKit Color component value is always between 0.0 and 1.0");
			// The product is truncated rather than rounded, so a fraction just under a whole step
			// maps to the lower byte.
			return (int)(rdkitColorComponentValue * 255);
		}

		/// <summary>
		/// Convert an Argb color into RDKit format
		/// </summary>
		/// <param name="argb"></param>
		/// <returns></returns>
		public static RDKitColor FromArgb(int argb)
		{
			// Color.FromArgb unpacks the four bytes of the integer, so each channel is 0 to 255
			// and the range checks in ConvertToRdkitComponentValue cannot fail; 255 becomes 1.0
			// and 51 becomes 0.2.
			Color color = Color.FromArgb(argb);
			return new RDKitColor
			{
				R = ConvertToRdkitComponentValue(color.R),
				G = ConvertToRdkitComponentValue(color.G),
				B = ConvertToRdkitComponentValue(color.B),
				A = ConvertToRdkitComponentValue(color.A)
			};
		}

		public Color ConvertToColor()
		{
			// Arguments go in alpha, red, green, blue order to match the Color.FromArgb overload
			// that takes four ints.
			return Color.FromArgb(ConvertFromRdkitComponentValue(A), ConvertFromRdkitComponentValue(R), ConvertFromRdkitComponentValue(G), ConvertFromRdkitComponentValue(B));
		}

		private double SetComponentValue(double componentValue)
		{
			// Shared by all four setters; it returns the value unchanged so it can be assigned
			// directly to the backing field.
			if (componentValue < 0.0 || componentValue > 1.0) throw new ArgumentException("Component value must be between 0.0 and 1.0");
			return componentValue;
		}
	
		/// <summary>
		/// Red value in RGBA space
		/// see http://www.rdkit.org/RDKit_Book.html#additional-information-about-the-c-molecule-and-reaction-drawers
		/// </summary>
		public double R
		{
			get
			{
				return _r;
			}
			set
			{
				_r = SetComponentValue(value);
			}
		}

		/// <summary>
		/// Green value in RGBA space
		/// see http://www.rdkit.org/RDKit_Book.html#additional-information-about-the-c-molecule-and-reaction-drawers
		///  </summary>
		public double G
		{
			get
			{
				return _g;
			}
			set
			{
				_g = SetComponentValue(value);
			}
		}

		/// <summary>
		/// Blue value in RGBA space
		/// see http://www.rdkit.org/RDKit_Book.html#additional-information-about-the-c-molecule-and-reaction-drawers
		/// </summary> 
		public double B
		{
			get
			{
				return _b;
			}
			set
			{
				_b = SetComponentValue(value);
			}
		}

		/// <summary>
		/// Transparency value in RGBA space
		/// see http://www.rdkit.org/RDKit_Book.html#additional-information-about-the-c-molecule-and-reaction-drawers
		/// </summary>
		public double A
		{
			get
			{
				return _a;
			}
			set
			{
				_a = SetComponentValue(value);
			}
		}
	}
}
