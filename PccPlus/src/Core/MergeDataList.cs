/*
 * Holds merge fields as an ordered list of keys plus a key-to-value map, and writes them as
 * caret-delimited text files that the mail merge classes open as data sources. Keys keeps
 * insertion order and may hold repeats or empty placeholders, while the map keeps one value per
 * key, so a repeated key writes its latest value in every position. Each Write...File method
 * builds a path under the template's resource folder, overwrites that file in the system default
 * encoding and returns the path.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Specialized;

namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for MergeDataList.
	/// </summary>
	public class MergeDataList
	{
		private StringDictionary _dictionary = new StringDictionary();
		private StringCollection _array			= new StringCollection();
		private char _delimiter = '^';
		public MergeDataList()
		{}

		public bool AddAll(string[] keys, string[] values)
		{
			// Mismatched lengths add nothing and return false; otherwise the pairs are added in
			// order.
			if (keys.Length != values.Length)
				return false;

			for (int i=0; i<keys.Length; i++)
			{
				Add(keys[i], values[i]);
			}
			return true;
		}

		#region Export Data
		public string WriteHeaderFile(PccPlusTemplate aTemplate)
		{
			string headFile = aTemplate.ResourcePath() + "\\" + @"head.txt";
			StreamWriter writer = new StreamWriter(headFile, false, System.Text.Encoding.Default);
			WriteKeys(writer);
		
			writer.Write(Environment.NewLine);

			WriteDelimiterRow(writer);
			writer.Close();
			return headFile;
		}
		public string WriteDataFile(PccPlusTemplate aTemplate)
		{
			string dataFile = aTemplate.ResourcePath() + "\\data.txt";
			StreamWriter writer = new StreamWriter(dataFile, false, System.Text.Encoding.Default);

			WriteValues(writer);
			writer.Write("\r\n");

			WriteDelimiterRow(writer);
			writer.Close();
			return dataFile;
		}

		public string WriteDataWithHeaderFile(PccPlusTemplate aTemplate)
		{
			string headFile = aTemplate.ResourcePath() + "\\headdata.txt";
			StreamWriter writer = new StreamWriter(headFile, false, System.Text.Encoding.Default);

			WriteKeys(writer);
			writer.Write("\r\n");

			WriteValues(writer);
			writer.Close();
			return headFile;
		}

		public void WriteKeys(StreamWriter aWriter)
		{
			bool first = true;
			foreach (string key in Keys)
			{
				if (first)
					first = false;
				else
					aWriter.Write(_delimiter);
				
				aWriter.Write(key);
			}
		}

		public void WriteValues(StreamWriter aWriter)
		{
			bool first = true;
			foreach (string key in Keys)
			{
				if (first)
					first = false;
				else
					aWriter.Write(_delimiter);

				// An empty key, such as one left by Put padding, still gets its delimiter but no
				// value, so the columns stay aligned with the key row.
				if (key.Length == 0)
					continue;
				aWriter.Write(Get(key));
			}
		}
		public void WriteDelimiterRow(StreamWriter aWriter)
		{
			// Writes one fewer delimiter than there are keys, so 3 keys give "^^". With no keys
			// the loop ends at once and only the newline is written.
			for (int i=0; i<Keys.Count-1; i++)
			{
				aWriter.Write(_delimiter);
			}
			aWriter.Write(aWriter.NewLine);
		}
		#endregion
		public int Count 
		{
			get { return _array.Count;}
		}

		public void Add(string key, string value)
		{
			_dictionary[key] = value;
			_array.Add(key);
		}

		public StringCollection Keys
		{
			get { return _array;}
		}

		/// <param name="anIndex">Index can be greater than count, empty place holders will be created</param>
		public void Put(int anIndex, string aKey, string aValue)
		{
			// Pads with empty keys until anIndex exists. With 2 keys, Put(4, ...) adds three
			// empties and then overwrites index 4, which leaves indexes 2 and 3 empty.
			while (_array.Count-1 < anIndex)
			{this._array.Add("");}
			
			_array[anIndex] = aKey;
			_dictionary[aKey] = aValue;
		}

		public string Get(int anIndex)
		{
			return Get(Keys[anIndex]);
		}

		public string Get(string aKey)
		{
			return _dictionary[aKey];
		}

		public string GetCaseInsensitive(string aKey)
		{
			foreach (string key in this._array)
			{
				// The first key that matches without regard to case wins; a miss returns an empty
				// string rather than null.
				if (String.Compare(aKey, key, true) == 0)
				{
					return Get(key);
				}
			}
			return "";
		}

		public void Update(string aKey, string aValue)
		{
			// Changes only the value and leaves the key order untouched; a key not already in Keys
			// is stored but is never written.
			_dictionary[aKey] = aValue;
		}
		
	}
}
