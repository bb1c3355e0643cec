/*
 * Turns principals into long ids and generates fresh ids; Begin and End AsyncProcessing are
 * declared as a pair around asynchronous processing.
 */
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor {
	internal interface IPrincipalProcessor {
		long ProcessPrincipal( Principal principal );
		long GenerateId();
		void BeginAsyncProcessing();
		void EndAsyncProcessing();
	}
}
