using System;
using System.Collections.Generic;


namespace GarmeVan.WebView
{
	public class TextScanner
	{
		/// <summary>
		/// A helper class for handling the search string
		/// </summary>
		private class SeachTerm
		{
			public string Term;
			public bool IsWildcard;
			public bool IsSingleWildcard;
			public int NextTermStartIndex;
		}


		private readonly List<SeachTerm> searchTerms;
		private bool matchCase;


		/// <summary>
		/// Checks if the given text matches the given search string. This method lazyly prepares the search string extraction only once so it saves performance when using it multiple times.
		/// </summary>
		/// <param name="textScanner">An additional word storage which is lazyly filled by this funtion.</param>
		/// <returns>Returns null if search is not valid. If search is valid but optional it returns true if the search string is empty.</returns>
		public static bool? IsMatchOptional(string text, string search, ref TextScanner textScanner)
		{
			if (string.IsNullOrEmpty(search))
				return null;

			if (textScanner == null)
				textScanner = new TextScanner(search, false);

			return textScanner.IsMatch(text);
		}

		public TextScanner(string search, bool matchCase = false)
		{
			this.matchCase = matchCase;
			this.searchTerms = ExtractSearchTerms(matchCase ? search : search.ToLowerInvariant());
		}

		public bool IsMatch(string text)
		{
			return IsMatch(searchTerms, 0, matchCase ? text : text.ToLowerInvariant());
		}

		private bool IsMatch(List<SeachTerm> searchTerms, int startIndex, string text, int firstTerm = 0, bool wasPreviousWildcard = false)
		{
			for (var i = firstTerm; i < searchTerms.Count; i++) {
				var searchTerm = searchTerms[i];
				var nextStartIndex = startIndex;
				var result = IsMatch(searchTerm, ref nextStartIndex, text, wasPreviousWildcard);
				if (!result)
					return false;

				// after a wildcard the term may also stand at a later occurrence
				if (wasPreviousWildcard && !searchTerm.IsWildcard && !searchTerm.IsSingleWildcard &&
					IsMatch(searchTerms, nextStartIndex - searchTerm.Term.Length + 1, text, i, true))
					return true;

				startIndex = nextStartIndex;
				wasPreviousWildcard = searchTerm.IsWildcard || wasPreviousWildcard && searchTerm.IsSingleWildcard;
			}

			if (!wasPreviousWildcard)
				return startIndex == text.Length;

			return true;
		}

		private bool IsMatch(SeachTerm searchTerm, ref int startAndNextIndex, string text, bool previousWasWildcard)
		{
			if (searchTerm.IsWildcard)
				return true;

			if (searchTerm.IsSingleWildcard) {
				++startAndNextIndex;
				return startAndNextIndex <= text.Length;
			}

			var foundIndex = text.IndexOf(searchTerm.Term, startAndNextIndex);
			if (foundIndex > -1) {
				if (!previousWasWildcard && foundIndex != startAndNextIndex)
					return false;

				startAndNextIndex = foundIndex + searchTerm.Term.Length;
				return true;
			}

			return false;
		}

		private List<SeachTerm> ExtractSearchTerms(string search)
		{
			var searchTerms = new List<SeachTerm>();

			var searchTerm = GetNextSearchTerm(0, search);
			while (searchTerm.Term.Length > 0) {
				searchTerms.Add(searchTerm);
				searchTerm = GetNextSearchTerm(searchTerm.NextTermStartIndex, search);
			}

			return searchTerms;
		}

		private SeachTerm GetNextSearchTerm(int startIndex, string search)
		{
			var searchTerm = new SeachTerm { NextTermStartIndex = startIndex };

			while (searchTerm.NextTermStartIndex < search.Length) {
				var character = search[searchTerm.NextTermStartIndex];

				if (character == '?' || character == '*') {
					if (startIndex != searchTerm.NextTermStartIndex)
						break;

					++searchTerm.NextTermStartIndex;
					searchTerm.IsSingleWildcard = character == '?';
					searchTerm.IsWildcard = character == '*';

					break;
				}

				++searchTerm.NextTermStartIndex;
			}

			searchTerm.Term = search.Substring(startIndex, searchTerm.NextTermStartIndex - startIndex);

			return searchTerm;
		}
	}
}
