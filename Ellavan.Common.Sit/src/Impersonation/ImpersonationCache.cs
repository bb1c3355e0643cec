/*
 * Caches Windows logon tokens keyed by user, domain and password, behind a lock the caller
 * supplies. Get takes the lock, rejects use after disposal, splits a domain off the user name,
 * creates and stores a token the first time a credential set is seen, and returns a duplicate of
 * the stored handle. Refresh disposes and drops every cached token under the same lock. Both
 * changes are announced through events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Impersonation
{
  public partial class ImpersonationCache : IProvider<ImpersonationParameters, ImpersonationToken>, IDisposable
  {
    /// <summary>
    /// Get, Refresh and Dispose each hold this lock for their whole body, so the private helpers
    /// assume it is already held.
    /// </summary>
    private readonly ILockPolicy _lockPolicy;

    private readonly Dictionary<TokenContext, ImpersonationToken> _tokens;

    private bool _isDisposed;

    private EventHandler _onImpersonationCacheHasBeenCleared;

    private EventHandler<EventArgs<TokenContext>> _onTokenHasBeenAdded;

    /// <summary>
    /// Chains to the private constructor for the dictionary; lockPolicy is required because every
    /// public method locks through it.
    /// </summary>
    public ImpersonationCache(ILockPolicy lockPolicy) : this()
    {
      _lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
    }

    private ImpersonationCache()
    {
      _tokens = new Dictionary<TokenContext, ImpersonationToken>();
    }

    public event EventHandler OnImpersonationCacheHasBeenCleared
    {
      add
      {
        EventHandler eventHandler;
        EventHandler comparand;

        // Lock-free subscribe: the combined delegate is published only if the field still holds
        // the value just read; otherwise CompareExchange returns the newer value and the loop
        // retries.
        do
        {
          eventHandler = _onImpersonationCacheHasBeenCleared;
          comparand = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(ref _onImpersonationCacheHasBeenCleared, comparand + value, comparand);
        }
        while (eventHandler != comparand);
      }

      remove
      {
        EventHandler eventHandler;
        EventHandler comparand;

        // Same retry loop, removing the handler; removing one never added leaves the delegate
        // unchanged.
        do
        {
          eventHandler = _onImpersonationCacheHasBeenCleared;
          comparand = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(ref _onImpersonationCacheHasBeenCleared, comparand - value, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    public event EventHandler<EventArgs<TokenContext>> OnTokenHasBeenAdded
    {
      add
      {
        EventHandler<EventArgs<TokenContext>> eventHandler;
        EventHandler<EventArgs<TokenContext>> comparand;

        do
        {
          eventHandler = _onTokenHasBeenAdded;
          comparand = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(ref _onTokenHasBeenAdded, comparand + value, comparand);
        }
        while (eventHandler != comparand);
      }

      remove
      {
        EventHandler<EventArgs<TokenContext>> eventHandler;
        EventHandler<EventArgs<TokenContext>> comparand;

        do
        {
          eventHandler = _onTokenHasBeenAdded;
          comparand = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(ref _onTokenHasBeenAdded, comparand - value, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    public ImpersonationToken Get(ImpersonationParameters parameters)
    {
      ImpersonationToken result;

      // Holding the lock across the disposal check and the lookup keeps Refresh or Dispose on
      // another thread from running between them.
      using (new AutoLock(_lockPolicy))
      {
        CheckOrThrowIfDisposed();

        result = GetInternal(parameters.UserName, parameters.Password);
      }

      return result;
    }

    public void Refresh()
    {
      using (new AutoLock(_lockPolicy))
      {
        CheckOrThrowIfDisposed();

        ClearInternal();
      }
    }

    public void Dispose()
    {
      using (new AutoLock(_lockPolicy))
      {
        // No disposal check here, so a repeated Dispose reaches DisposeContext again.
        DisposeContext();
      }
    }

    private ImpersonationToken GetInternal(string user, string password)
    {
      string domain;
      string userName;

      // The cache key uses the split domain and name, not the raw user string.
      ImpersonateHelper.SplitDomain(user, out domain, out userName);

      TokenContext context = new TokenContext(userName, domain, password);

      // Handlers run inside the cache lock and before the token is created and stored.
      if (_tokens.ContainsKey(context) == false)
      {
        if (_onTokenHasBeenAdded != null)
        {
          _onTokenHasBeenAdded(this, new EventArgs<TokenContext>(context));
        }

        _tokens.Add(context, ImpersonateHelper.CreateImpersonationToken(userName, domain, password));
      }

      // The caller owns and disposes its duplicate; the cached original stays open for later
      // requests.
      return ImpersonateHelper.DuplicateHandle(_tokens[context]);
    }
    private void ClearInternal()
    {
      // Iterates over a copy of the keys, because removing entries while enumerating Keys would
      // throw.
      foreach (TokenContext context in _tokens.Keys.ToList())
      {
        _tokens[context].Dispose();
        _tokens.Remove(context);
      }

      // Raised even when the cache was already empty.
      if (_onImpersonationCacheHasBeenCleared != null)
      {
        _onImpersonationCacheHasBeenCleared(this, EventArgs.Empty);
      }
    }

    private void CheckOrThrowIfDisposed()
    {
      if (_isDisposed)
      {
        throw new ObjectDisposedException(null);
      }
    }

    // ReSharper disable once InconsistentNaming
    public class TokenContext
    {
      /// <summary>
      /// Equality and hash cover all three fields, so the same user with a different password gets
      /// a separate cached token.
      /// </summary>
      private readonly string _domain;

      private readonly string _password;

      private readonly string _user;

      public TokenContext(string user, string domain, string password)
      {
        _user = user;
        _domain = domain;
        _password = password;
      }

      public string User
      {
        get
        {
          return _user;
        }
      }

      public string Domain
      {
        get
        {
          return _domain;
        }
      }

      public string Password
      {
        get
        {
          return _password;
        }
      }

      /// <summary>
      /// Leaves the password out of the text.
      /// </summary>
      public override string ToString()
      {
        return $"{{User:'{User}', Domain:'{Domain}'}}";
      }

      protected bool Equals(TokenContext other)
      {
        // Static string.Equals compares ordinally and treats two nulls as equal, so "Bob" and
        // "bob" make different keys.
        return string.Equals(User, other.User) && string.Equals(Domain, other.Domain) && string.Equals(Password, other.Password);
      }

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(null, obj))
        {
          return false;
        }

        if (ReferenceEquals(this, obj))
        {
          return true;
        }

        // Requires the exact same type, so a derived instance never equals a base one.
        if (obj.GetType() != this.GetType())
        {
          return false;
        }

        return this.Equals((TokenContext)obj);
      }

      public override int GetHashCode()
      {
        unchecked
        {
          // Uses 0 for a null field so the hash agrees with Equals; unchecked lets the 397
          // products wrap.
          return (((this.User != null ? this.User.GetHashCode() : 0) * 397) ^ (this.Domain != null ? this.Domain.GetHashCode() : 0)) * 397 ^ (this.Password != null ? this.Password.GetHashCode() : 0);
        }
      }
    }
  }
}
