using System;

namespace Ellavan.Common.Sit.Service.Decorator
{
	/// <summary>
	///     <para>
	///         Implements a service decorator, to create callbacks for the service actions.
	///     </para>
	/// </summary>
	public class ServiceDecorator : IService, IDisposable
	{
		private readonly IService _service;
		private Action _afterDispose;
		private Action _afterStart;
		private Action _afterStop;
		private Action _beforeDispose;
		private Action _beforeStart;
		private Action _beforeStop;

		/// <summary>
		///     <para>
		///         Initializes the service decorator container with the specified service instance.
		///     </para>
		/// </summary>
		/// <param name="target">The service to decorate.</param>
		/// <exception cref="System.ArgumentNullException">Service instance must be specified.</exception>
		public ServiceDecorator(IService target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			_service = target;
		}

		/// <summary>
		///     <para>The action, which will be invoked before the service start.</para>
		/// </summary>
		public Action BeforeStart
		{
			get { return _beforeStart; }
			set { _beforeStart = value; }
		}

		/// <summary>
		///     <para>The action, which will be invoked after the service start.</para>
		/// </summary>
		public Action AfterStart
		{
			get { return _afterStart; }
			set { _afterStart = value; }
		}

		/// <summary>
		///     <para>Starts the service.</para>
		/// </summary>
		public void Start()
		{
			if (BeforeStart != null)
			{
				BeforeStart();
			}

			_service.Start();

			if (AfterStart != null)
			{
				AfterStart();
			}
		}

		/// <summary>
		///     <para>The action, which will be invoked before the service stop.</para>
		/// </summary>
		public Action BeforeStop
		{
			get { return _beforeStop; }
			set { _beforeStop = value; }
		}


		/// <summary>
		///     <para>The action, which will be invoked after the service stop.</para>
		/// </summary>
		public Action AfterStop
		{
			get { return _afterStop; }
			set { _afterStop = value; }
		}

		/// <summary>
		///     <para>Stops the service.</para>
		/// </summary>
		public void Stop()
		{
			if (BeforeStop != null)
			{
				BeforeStop();
			}

			_service.Stop();

			if (AfterStop != null)
			{
				AfterStop();
			}
		}

		/// <summary>
		///     <para>The action, which will be invoked before the service dispose.</para>
		/// </summary>
		public Action BeforeDispose
		{
			get { return _beforeDispose; }
			set { _beforeDispose = value; }
		}

		/// <summary>
		///     <para>The action, which will be invoked after the service dispose.</para>
		/// </summary>
		public Action AfterDispose
		{
			get { return _afterDispose; }
			set { _afterDispose = value; }
		}

		/// <summary>
		///     <para>Disposes the service.</para>
		/// </summary>
		public void Dispose()
		{
			if (BeforeDispose != null)
			{
				BeforeDispose();
			}

			// The decorated service is disposed here, so this decorator owns its lifetime once it
			// wraps it.
			_service.Dispose();

			if (AfterDispose != null)
			{
				AfterDispose();
			}
		}
	}
}
