/*
 * Shifts an audit event's UTC run time by a per-server minute offset read over remote WMI. Correct
 * loads the forest's Exchange server list once per instance, on first use. It then finds the
 * event's originating server in that list. If found, it subtracts the server's offset from
 * RunDateUTC and writes the result back in the UTC timestamp pattern. Offsets are cached per FQDN
 * inside the instance, so each server is queried at most once per instance.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ellavan.ADA.Common.Configurations;
    using Ellavan.Common.Services;

    public class TimeZoneCorrector
	{
		private	List<ServerCatalog>	servers = null;
		private	readonly	int	RETRY_COUNT		= 3;
		private	readonly	TimeSpan	TIMEOUT		= new TimeSpan(0, 10, 0);
        private readonly Dictionary<string, int> 
            HASHED_UTC = new Dictionary<string, int>();

		public	TimeZoneCorrector()
		{
		}

		private	void	CheckServers(string	domainName)
		{
			if(this.servers == null)
				this.servers = Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServers(
					domainName, new Exchange2016CumilativeUpdateFilter());		
		}

		internal	void	Correct(string	domainName, string	user, string	hostname, AALResult._Event	aalResultEvent)
		{
			this.CheckServers(domainName);

			// Equals is ordinal and case-sensitive, so a server name differing only in case is not
			// found. Events from servers not in the list keep their time.
			ServerCatalog	server = this.servers.FirstOrDefault(a=> a.ServerFQDN.Equals(aalResultEvent.OriginatingServer));
			if(server != null)
			{
				int	minsCorrect = this.GetMinsCorrect(user, hostname, server.ServerFQDN);
				DateTime	when = Convert.ToDateTime(aalResultEvent.RunDateUTC).ToUniversalTime();
				// Example: 12:30 with an offset of 60 becomes 11:30; a negative offset moves the
				// time later.
				when = when.AddMinutes(-1 * minsCorrect);
				aalResultEvent.RunDateUTC = when.ToString(Timestamp.PatternUTC);			
			}
		}

		private	int	GetMinsCorrect(string	user, string	hostnames, string	fqdn)
		{
			if(user == null)
				throw new ArgumentNullException("user");
			if(hostnames == null)
				throw new ArgumentNullException("hostnames");
			
			int	minsCorrect;				
			if(!this.HASHED_UTC.TryGetValue(fqdn, out minsCorrect))
			{
				try
				{
					// The WMI read is wrapped in the retry policy with a count of three, and the
					// whole retry sequence in the timeout policy with ten minutes.
					minsCorrect = TimeoutExecutionPolicy.Execute<int>(()=> RetryExecutionPolicy.Execute<int>(
						()=> RemoteWmiReader.ReadRemoteWmiInt(user, hostnames, fqdn), this.RETRY_COUNT), 
						this.TIMEOUT);
                    System.Diagnostics.Trace.TraceInformation(
                        String.Format("Correct time by {1} mins on {0}.", fqdn, minsCorrect));
					this.HASHED_UTC.Add(fqdn, minsCorrect);

				}
                catch (Exception	exc)
				{
					System.Diagnostics.Trace.TraceError("Timeout exception: {0}", exc.ToString());
					// The failing server is cached with a zero offset before rethrowing. This call
					// fails, but later calls for that server skip the query and apply no
					// correction.
					this.HASHED_UTC.Add(fqdn, 0);
					throw;
				}
			}
			
			return	minsCorrect;
		}
	}
}
