using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Service;

namespace Ellavan.Common.Sit.CpuThrottling
{
	/// <summary>
	/// Lost from the decompiled tree; CpuThrottlingService implements it. Put hands over new
	/// settings, Start applies them, Stop lifts the limit.
	/// </summary>
	public interface ICpuThrottlingService : IService, IConsumer<CpuThrottlingSettings>
	{
	}
}
