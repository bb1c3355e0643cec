namespace Ellavan.Common.Sit.OperationService.Keys
{
	// The rest of CommonOperationKey, lost from the decompiled tree: the constructor that
	// Extensions.ToCommonOperationKey calls.
	public partial class CommonOperationKey
	{
		public CommonOperationKey(string operationName)
			: base(operationName)
		{
		}
	}
}
