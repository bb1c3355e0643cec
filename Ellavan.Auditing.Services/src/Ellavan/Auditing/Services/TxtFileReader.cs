/*
 * Parses a text file into a key/value dictionary. Each trimmed, non-empty line is split at its
 * first '=', and both key and value are trimmed. A line with no '=' becomes a key with an empty
 * value. Lines starting with '#' are skipped unless readCommentedRows is set, and later lines
 * overwrite earlier ones with the same key. A missing file gives an empty dictionary. A read
 * failure returns whatever was collected rather than throwing, and a failing row is traced and
 * skipped.
 */
namespace Ellavan.Auditing.Services
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Reads settings from the text file to the dictionary(KeyValuePair) object
	/// </summary>
	public class TxtFileReader : IDataReader
	{
		private string filename;

		public TxtFileReader(string filename)
		{
			this.filename = filename;
		}

		public static readonly char commentChar = '#';
		public static readonly string separatorChar = "=";

		public string Filename
		{
			set { filename = value; }
		}

		/// <summary>
		/// Get keys (any text string without data) from CFG file.
		/// </summary>
		/// <param name="readCommentedRows">Flag to read commented rows too</param>
		public IList<string> GetKeysOnly(bool readCommentedRows)
		{
			// Keys come from GetData, so a key that repeats in the file appears once.
			var list = new List<string>();
			foreach (var pair in this.GetData(readCommentedRows))
			{
				list.Add(pair.Key);
			}
			return list;
		}

		public IDictionary<string, string> GetData(bool readCommentedRows)
		{
			var result = new Dictionary<string, string>();

			try
			{
				if (File.Exists(this.filename))
				{
					using (StreamReader sr = new StreamReader(this.filename, Encoding.Default))
					{
						string line;
						while ((line = sr.ReadLine()) != null)
						{
							try
							{
								var temp = line.Trim();
								line = temp;

								if (!string.IsNullOrEmpty(line))
								{
									//filter commented lines//
									if (readCommentedRows || (!readCommentedRows && line.TrimStart().ToCharArray()[0] != commentChar))
									{
										// For example, ' Port = 8080 ' gives key 'Port' and value
										// '8080', and 'a=b=c' gives key 'a' and value 'b=c'.
										if (line.IndexOf(separatorChar) == -1)
											result[line] = string.Empty;
										else
										{
											var key = line.Substring(0, line.IndexOf(separatorChar));
											var value = line.Substring(line.IndexOf(separatorChar) + 1);
											key = key.Trim();
											value = value.Trim();
											result[key] = value;
										}
									}
								}
							}
							catch (Exception ex)
							{
								Trace.TraceWarning("Wrong row '{0}' looks like this row will be unreadable. Message = {1}\n\r{2}",
												   line, ex.Message, ex.StackTrace);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Error occured while reading network settings from text file {0}. Agent startup params cannot be read. Message = {1}\n\r{2}",
								 this.filename, ex.Message, ex.StackTrace);
			}

			return result;
		}
	}
}
