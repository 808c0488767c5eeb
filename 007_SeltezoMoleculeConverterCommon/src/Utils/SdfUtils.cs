using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Seltezo.MoleculeConverter.Common.Utils
{
	public class SdfFile
	{
		private readonly string _sourceFile;
		private string _content;
		/// <summary>
		/// Throws FileNotFoundException for a missing path and reads the whole file once; Sanitize
		/// works on this in-memory copy.
		/// </summary>
		public SdfFile(string filePath)
		{
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException("SDF File not found", filePath);
			}
			_sourceFile = filePath;
			_content = File.ReadAllText(filePath);
		}

		public int GetMoleculesCount()
		{
			// Multiline lets ^ match at every line start, so each line beginning with $$$$ counts
			// once; a final record without that terminator is not counted.
			var regex = new Regex(@"^[$]{4}", RegexOptions.Multiline);
			return regex.Matches(_content).Count;
		}

		public void Sanitize(List<string> fieldNames, List<char> inputArgsExtraCharactersToEscape)
		{
			List<string> fieldsToSanitize;
			bool executeSanitize = NeedSanitize(fieldNames, inputArgsExtraCharactersToEscape, out fieldsToSanitize);
			// The source file is rewritten only when at least one listed name needs escaping;
			// otherwise it is left untouched.
			if (executeSanitize)
			{
				_content = SanitizeContent(_content, fieldNames, inputArgsExtraCharactersToEscape);
				File.WriteAllText(_sourceFile, _content, Encoding.UTF8);
			}
		}

		public static bool NeedSanitize(List<string> fieldNames, List<char> inputArgsExtraCharactersToEscape, out List<string> fieldsToSanitize)
		{
			List<char> characterToUse = ForbiddenCharacterInFieldName.ToList();
			// Null or empty extras mean only the built-in list applies. fieldNames itself must not
			// be null, because Where throws on null.
			if (inputArgsExtraCharactersToEscape != null && inputArgsExtraCharactersToEscape.Any())
			{
				characterToUse = characterToUse.Concat(inputArgsExtraCharactersToEscape).ToList();
			}
			var forbiddenCharacters = characterToUse.ToArray();
			Func<string, bool> checkFieldNameForbiddenCharacters = (fieldName) => fieldName.IndexOfAny(forbiddenCharacters) != -1;
			fieldsToSanitize = fieldNames.Where(checkFieldNameForbiddenCharacters).ToList(); //check if there is any forbidden characters
			return fieldsToSanitize.Any();
		}

		public static string SanitizeContent(string content, List<string> fieldNames, List<char> inputArgsExtraCharactersToEscape)
		{
			string sanitizedContent = content;
			List<string> fieldsToSanitize;
			bool executeSanitize = NeedSanitize(fieldNames, inputArgsExtraCharactersToEscape, out fieldsToSanitize);
			if (executeSanitize)
			{
				foreach (var fieldToSanitize in fieldsToSanitize)
				{
					var regex = new Regex(@">[ ]+<" + Regex.Escape(fieldToSanitize) + @">", RegexOptions.Multiline);
					var sanitizedFieldname = SanitizeFieldName(fieldToSanitize, inputArgsExtraCharactersToEscape);
					sanitizedContent = regex.Replace(sanitizedContent, @">" + $" <{sanitizedFieldname}>");
				}
			}
			return sanitizedContent;
		}

		public static string SanitizeFieldName(string fieldToSanitize, List<char> inputArgsExtraCharactersToEscape)
		{
			string sanitizedContent = fieldToSanitize;
			List<char> characterToUse = ForbiddenCharacterInFieldName.ToList();
			if (inputArgsExtraCharactersToEscape != null && inputArgsExtraCharactersToEscape.Any())
			{
				characterToUse = characterToUse.Concat(inputArgsExtraCharactersToEscape).ToList();
			}
			foreach (var character in characterToUse)
			{
				sanitizedContent = sanitizedContent.Replace(character.ToString(), string.Format(@"\u{0:X4}", (int)character));
			}
			return sanitizedContent;
		}

		public static string DecodeSanitizedFieldName(string column)
		{
			return Regex.Unescape(column);
		}

		public static readonly char[] ForbiddenCharacterInFieldName = new[] {
			'-','.','<','>','=','%',
			'α','β','γ','δ','ε','ζ','η','θ','ι','κ','λ','µ','ν','ξ','ο','π','ρ','σ','τ','υ','φ','χ','ψ','ω',
			'Α','Β','Γ','Δ','Ε','Ζ','Η','Θ','Ι','Κ','Λ','Μ','Ν','Ξ','Ο','Π','Ρ','Σ','Τ','Υ','Φ','Χ','Ψ','Ω'};
	}

	public static class StringExtensions
	{
		public static bool IsMultiline(this string value)
		{
			// True when the string holds a line feed; value must not be null.
			return (value.Contains("\n") || value.Contains("\r\n"));
		}
	}
}
