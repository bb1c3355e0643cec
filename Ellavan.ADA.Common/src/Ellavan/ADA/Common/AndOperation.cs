/*
 * Folds booleans with AND; Result starts true, so zero inputs give true.
 */
namespace Ellavan.ADA.Common
{
	public class AndOperation : ILogicOperation
	{
		private bool _result = true;
		public bool Result
		{
			get
			{
				return _result;
			}
		}

		public void Accumulate(bool value)
		{
			_result = _result && value;
		}
	}
}
