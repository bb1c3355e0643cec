/*
 * Hosts one service built by a creation policy. It starts that service at most once and exposes
 * its status calculator and cancellation source only while started. Start asks the policy for the
 * service, calculator and cancellation source as one set, keeps them and starts the service. Stop
 * stops and disposes the service and clears the references, so a later Start builds a fresh set.
 * The accessors throw InvalidOperationException before Start and after Stop.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Status.Calculator;

public sealed class SitServiceHost : IStatusSource, IServiceControl
{
    #region Fields

    private readonly ICreationPolicy<SitServiceProducts> creationPolicy;
    /// <summary>
    /// Set only after the service has started. If Create or the service's Start throws, the host
    /// stays stopped and a later Start tries again.
    /// </summary>
    private bool isStarted;
    private IService service;
    private IStatusCalculator statusCalculator;
    private ICancellationTokenSource cancellationTokenSource;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SitServiceHost" /> class.
    /// </summary>
    /// <param name="creationPolicy">The creation policy.</param>
    /// <exception cref="System.ArgumentNullException">creationPolicy</exception>
    public SitServiceHost(ICreationPolicy<SitServiceProducts> creationPolicy)
    {
        this.creationPolicy = creationPolicy ?? throw new System.ArgumentNullException(nameof(creationPolicy));
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Gets the status calculator of the started service.
    /// </summary>
    public IStatusCalculator GetStatusCalculator()
    {
        this.GuardStarted();
        return this.statusCalculator;
    }

    /// <summary>
    /// Gets the cancellation token source of the started service.
    /// </summary>
    public ICancellationTokenSource GetCancellationTokenSource()
    {
        this.GuardStarted();
        return this.cancellationTokenSource;
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public void Start()
    {
        if (false == this.isStarted)
        {
            SitServiceProducts sitContext = this.creationPolicy.Create();
            this.service = sitContext.Service;
            this.statusCalculator = sitContext.StatusCalculator;
            this.cancellationTokenSource = sitContext.CancellationTokenSource;
            this.service.Start();

            this.isStarted = true;
        }
    }

    /// <summary>
    /// Stops this instance.
    /// </summary>
    public void Stop(System.TimeSpan timeSpan)
    {
        if (this.isStarted)
        {
            // Cleared first, so the accessors fail at once while the shutdown below runs.
            this.isStarted = false;
            this.service.Stop();
            ((System.IDisposable)this.service).Dispose();
            this.service = null;
            this.statusCalculator = null;
        }
    }
    #endregion

    #region Private methods

    private void GuardStarted()
    {
        if (false == this.isStarted)
        {
            throw new System.InvalidOperationException(nameof(this.isStarted));
        }
    }

    #endregion
}
