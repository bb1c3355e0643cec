using System.Collections.Generic;

namespace Ellavan.ADA.Common.EllavanLists
{

	//This interface declares the functions to be defined by data readers.
	public interface IDataReader
	{
		/// <summary>
		/// The flag selects whether commented rows are returned along with ordinary ones.
		/// </summary>
		Dictionary<string, string> GetData(bool readCommentedRows);
		List<string> GetKeysOnly(bool readCommentedRows);
		void WriteData(Dictionary<string, string> data);
	} //IDataReader
}
